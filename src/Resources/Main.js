/* Configuration sheet: sets up the page once it is loaded (tabs, filter, sortable tables, row colours). */
var ConfigurationSheet = ConfigurationSheet || {};

$(function () {
    ConfigurationSheet.tabs();
    ConfigurationSheet.filter();
    $('table').tablesorter();
    ConfigurationSheet.colorRows();
});

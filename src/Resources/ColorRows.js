/* Configuration sheet: gives the visible rows of each table alternating "odd" and "even" classes. */
var ConfigurationSheet = ConfigurationSheet || {};

ConfigurationSheet.colorRows = function () {
    $('table').each(function () {
        $(this).find('tr:has(td)').removeClass('odd even').filter(':visible').each(function (index) {
            $(this).addClass(index % 2 === 0 ? 'even' : 'odd');
        });
    });
};

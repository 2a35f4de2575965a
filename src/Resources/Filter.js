/* Configuration sheet: the text typed in the "filter" box hides the table rows that do not contain it. */
var ConfigurationSheet = ConfigurationSheet || {};

ConfigurationSheet.filter = function () {
    $('#filter').on('input', function () {
        var text = $(this).val().toLowerCase();
        $('table tr:has(td)').each(function () {
            $(this).toggle($(this).text().toLowerCase().indexOf(text) !== -1);
        });
        ConfigurationSheet.colorRows();
    });
};

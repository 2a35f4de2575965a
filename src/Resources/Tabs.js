/* Configuration sheet: links in ".tabs" show the section their href names and hide the other ".tab" sections. */
var ConfigurationSheet = ConfigurationSheet || {};

ConfigurationSheet.tabs = function () {
    var links = $('.tabs a');
    links.on('click', function (event) {
        event.preventDefault();
        links.removeClass('active');
        $(this).addClass('active');
        $('.tab').hide();
        $($(this).attr('href')).show();
        ConfigurationSheet.colorRows();
    });
    links.first().click();
};

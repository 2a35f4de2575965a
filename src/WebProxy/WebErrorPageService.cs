/*
 * Builds HTML error pages and wraps them in raw HTTP/1.1 response bytes. GenerateErrorResponse
 * renders the page through GenerateErrorPage, which also logs the header and message, then puts a
 * status line and headers in front of it.
 */
using System.Globalization;
using System.Text;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;

namespace CA.Core.WebProxy;

[SingleInstance]
public class WebErrorPageService : IWebErrorPageService
{
    public byte[] GenerateErrorResponse(string statusCode, string header, string message)
    {
        string htmlContent = GenerateErrorPage(header, message);
        byte[] contentBytes = Encoding.UTF8.GetBytes(htmlContent);

        // Content-Length is the UTF-8 byte count, not the string length, so non-ASCII text is
        // sized correctly. The empty line ends the headers.
        string httpResponseHead =
            $"HTTP/1.1 {statusCode}\r\n" +
            $"Date: {DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture)}\r\n" +
            $"Content-Length: {contentBytes.Length}\r\n" +
            $"Content-Type: text/html; charset=UTF-8\r\n\r\n";

        // statusCode is written verbatim after "HTTP/1.1", so it must include the reason phrase,
        // for example "404 Not Found".
        return Encoding.ASCII.GetBytes(httpResponseHead).Concat(contentBytes).ToArray();
    }

    public string GenerateErrorPage(string header, string message, bool useDarkTheme = false)
    {
        string backgroundColor = string.Empty;
        string color = string.Empty;
        string boxColor = "#808080";

        // The light theme leaves background and text colour to browser defaults. The dark theme
        // sets both and darkens the card border.
        if (useDarkTheme)
        {
            backgroundColor = "background-color: #2B2B2B;\n";
            color = "color: #F4F4F4;\n";
            boxColor = "#404040";
        }

        Log.Info($"Generated web error page: \n {header} \n {message}");

        return 
            $@"<!DOCTYPE html>
<html>
<head>
<title>
ACS Web Error Page
</title>
<style>
body
{{
font-family: 'Segoe UI';
font-size: 10;
text-align: center;
{color}{backgroundColor}}}
.Card
{{
position: absolute;
top: 50%;
left: 50%;
transform: translate(-50%, -50%);
padding: 25px;
width: 400px;
border-style: solid;
border-width: thin;
border-radius: 5px;
border-color: {boxColor};
box-shadow: 7px 7px 10px rgba(0,0,0,0.5);
}}
</style>
</head>
<body margin=""auto"">
<div class=""Card"">
<b>{header}</b>
<p>{message}</p>
</div>
</body>
</html>";
    }
}

using System.Threading.Tasks;
using Microsoft.AspNetCore.Razor.Hosting;

// Registers the compiled layout under its page path, so that views find it as "_Layout".
[assembly: RazorCompiledItem(typeof(pbxReporter.Pages.Shared.Pages_Shared__Layout), @"mvc.1.0.view", @"/Pages/Shared/_Layout.cshtml")]

// Namespaces of the larger program that the layout's imports name; no type of them is used here.
namespace pbxReporter.BLL { }
namespace pbxReporter.Models.ViewModels { }
namespace pbxReporter.Models.Repositories { }

namespace pbxReporter.Pages.Shared
{
    /// <summary>
    /// The body of the shared layout: a plain page with the title, links to the four screens and
    /// the view itself.
    /// </summary>
    public partial class Pages_Shared__Layout
    {
        public override Task ExecuteAsync()
        {
            WriteLiteral("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\" />\n<title>");
            Write(ViewData["Title"]);
            WriteLiteral(" - pbxReporter</title>\n</head>\n<body>\n<nav><a href=\"/Nalozi/NoviNalog\">Novi nalog</a> | <a href=\"/Nalozi/ListaNaloga\">Lista naloga</a> | <a href=\"/Nalozi/NoviParametar\">Novi parametar</a> | <a href=\"/Nalozi/ListaParametara\">Lista parametara</a></nav>\n<hr />\n");
            Write(RenderBody());
            WriteLiteral("\n</body>\n</html>\n");
            return Task.CompletedTask;
        }
    }
}

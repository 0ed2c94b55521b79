// Stand-in for the jQWidgets ASP.NET Core tag helpers, which no package registry here serves: the
// shared layout imports this namespace but uses none of its tag helpers, so it is declared empty.
namespace jQWidgets.AspNetCore.Mvc.TagHelpers { }

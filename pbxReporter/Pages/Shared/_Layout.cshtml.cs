namespace pbxReporter.Pages.Shared
{
    #line hidden
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#line 1 "D:\cs\pbxReporter\TestReport.Views\Pages\_ViewImports.cshtml"
using pbxReporter;

#line default
#line hidden
#line 2 "D:\cs\pbxReporter\TestReport.Views\Pages\_ViewImports.cshtml"
using pbxReporter.Models;

#line default
#line hidden
#line 3 "D:\cs\pbxReporter\TestReport.Views\Pages\_ViewImports.cshtml"
using pbxReporter.BLL;

#line default
#line hidden
#line 4 "D:\cs\pbxReporter\TestReport.Views\Pages\_ViewImports.cshtml"
using pbxReporter.Models.ViewModels;

#line default
#line hidden
#line 5 "D:\cs\pbxReporter\TestReport.Views\Pages\_ViewImports.cshtml"
using pbxReporter.Models.Repositories;

#line default
#line hidden
#line 6 "D:\cs\pbxReporter\TestReport.Views\Pages\_ViewImports.cshtml"
using jQWidgets.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#line 1 "D:\cs\pbxReporter\TestReport.Views\Pages\Shared\_Layout.cshtml"

#line default
#line hidden
#line 2 "D:\cs\pbxReporter\TestReport.Views\Pages\Shared\_Layout.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#line 3 "D:\cs\pbxReporter\TestReport.Views\Pages\Shared\_Layout.cshtml"
using Microsoft.AspNetCore.Mvc.RazorPages;

#line default
#line hidden

	#pragma warning disable 1998
	[Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"46c875b0c5e14b60e96fb97451dd5081fcd3158a", @"/Pages/Shared/_Layout.cshtml")]
	[Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"34039a4119948caa6b04b09ce2c0fd63a3562fa4", @"/Pages/_ViewImports.cshtml")]
    public partial class Pages_Shared__Layout : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning restore 1998
    }
}

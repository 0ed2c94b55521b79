/*
 * Builds and runs the web host with MVC controllers, the ccexchangeContext database context, and
 * authentication through the StandInSignIn scheme followed by authorization.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using pbxReporter;
using pbxReporter.Data.CcExchange;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddMvc();
builder.Services.AddDbContext<ccexchangeContext>();
builder.Services.AddAuthentication(StandInSignIn.Scheme).AddScheme<AuthenticationSchemeOptions, StandInSignIn>(StandInSignIn.Scheme, null);
builder.Services.AddAuthorization();

var app = builder.Build();

app.UseStaticFiles();
// Routing runs first so that authentication and authorization see the matched endpoint, and
// authentication must precede authorization.
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();

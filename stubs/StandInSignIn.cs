// Stand-in for the sign-in service of the larger program, which is not part of this code: it signs
// each request in as the user that the setting "StandInUser" names (NameIdentifier and Name claims).
// Without that setting requests stay anonymous and [Authorize] refuses them.
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace pbxReporter
{
    public class StandInSignIn : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string Scheme = "StandIn";
        private readonly IConfiguration configuration;

        public StandInSignIn(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, IConfiguration _Configuration)
            : base(options, logger, encoder)
        {
            configuration = _Configuration;
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string user = configuration["StandInUser"];
            if (string.IsNullOrEmpty(user)) return Task.FromResult(AuthenticateResult.NoResult());

            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, user), new Claim(ClaimTypes.Name, user) }, Scheme);
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme)));
        }
    }
}

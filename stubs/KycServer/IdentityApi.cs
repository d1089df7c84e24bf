// Stand-in for the KYC backend: the identity calls (login-init, co-brand logo and its image, login,
// progress reports and device position).
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using TALNEVEX.Mobile.Core;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;

namespace KycServer
{
    /// <summary>
    /// identity/* and identitycommon/*.
    /// </summary>
    internal static class IdentityApi
    {
        private const string LoginInitSuffix = "login-init";

        /// <summary>
        /// A 1x1 PNG, the image of every co-brand logo.
        /// </summary>
        private static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR42mNgAAAAAgAB5Sfe/AAAAABJRU5ErkJggg==");

        public static void Map(WebApplication app, CaseStore store)
        {
            app.Post("/api/identity/login-init", x => LoginInit(x, store));
            app.Post("/api/identity/find-additional-logo", x => FindAdditionalLogo(x, store));
            app.Post("/api/identitycommon/login", x => Login(x, store));
            app.Post("/api/identitycommon/update-status", x => UpdateStatus(x, store));
            app.Post("/api/identitycommon/update-device-address", x => UpdateDeviceAddress(x, store));
            foreach (var logo in store.Data.Customers.Values.SelectMany(x => x.Logos.Values).Distinct())
            {
                app.MapGet(logo, () => Results.Bytes(BlankPng, "image/png"));
            }
        }

        /// <summary>
        /// The customer's login page. When the header carries a real code ("{code}login-init"),
        /// the date of birth is required exactly when that code has one.
        /// </summary>
        private static async Task<IResult> LoginInit(HttpContext context, CaseStore store)
        {
            var customerIdentifier = await Wire.Read<string>(context.Request) ?? Wire.Header(context.Request, Wire.CustomerHeader);
            var customer = store.Data.CustomerKey(customerIdentifier);
            var reply = Wire.Copy(store.Data.Customers[customer].LoginInit);
            reply.Config ??= new LoginModuleConfig();

            var match = store.FindCode(HintCode(context.Request));
            if (match != null && match.Customer == customer)
            {
                reply.Config.RequireDateOfBirth = match.Record.DateOfBirth != null;
            }

            return Wire.Reply(reply);
        }

        /// <summary>
        /// The co-brand logo path for the first two characters of the code, or "".
        /// </summary>
        private static async Task<IResult> FindAdditionalLogo(HttpContext context, CaseStore store)
        {
            var hint = await Wire.Read<string>(context.Request) ?? HintCode(context.Request);
            var customer = store.Data.Customers[store.Data.CustomerKey(Wire.Header(context.Request, Wire.CustomerHeader))];
            var key = CaseStore.NormaliseCode(hint);
            key = key.Length > 2 ? key.Substring(0, 2) : key;
            return Wire.Reply(customer.Logos.GetValueOrDefault(key) ?? string.Empty);
        }

        /// <summary>
        /// Checks the code, date of birth and app version; answers the code's journey (a Status
        /// journey once the case is finished) with the package, step and resume point kept for it.
        /// </summary>
        private static async Task<IResult> Login(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<IdentityLoginModel>(context.Request);
            var code = CaseStore.NormaliseCode(Wire.Header(context.Request, Wire.CodeHeader) ?? model.AccessCode);
            var match = store.FindCode(code);
            var customerIdentifier = Wire.Header(context.Request, Wire.CustomerHeader) ?? model.CustomerIdentifier;
            if (match == null || (customerIdentifier != null && store.Data.CustomerKey(customerIdentifier) != match.Customer))
            {
                return LoginError(IdentityLoginResponseErrorType.AccessCodeInvalid, $"The access code '{code}' is not valid.");
            }

            if (match.Record.DateOfBirth != null)
            {
                var sent = model.DateOfBirth != DateTime.MinValue
                    ? model.DateOfBirth.ToString(Wire.DateFormat, CultureInfo.InvariantCulture)
                    : Wire.Header(context.Request, Wire.BirthDateHeader);
                if (sent != match.Record.DateOfBirth)
                {
                    return LoginError(IdentityLoginResponseErrorType.BirthDateInvalid, "The date of birth does not match the access code.");
                }
            }

            var customer = store.Data.Customers[match.Customer];
            if (IsBelow(model.AppVersion, customer.MinAppVersion))
            {
                return LoginError(IdentityLoginResponseErrorType.OutdatedVersion, $"App version {model.AppVersion} is below {customer.MinAppVersion}.");
            }

            var c = store.Open(code, match);
            lock (c.Sync)
            {
                c.Language = model.Language;
                var journey = Wire.Copy(store.JourneyOf(c));
                if (c.Finished)
                {
                    journey.Modules = new List<ModuleModel> { Wire.Copy(store.Data.FinishedStatus) };
                    journey.CasePropertyRules.Clear();
                    journey.CasePropertyValidations.Clear();
                }

                foreach (var module in journey.Modules)
                {
                    module.ProcessCaseProperties(c.Answers);
                }

                return Wire.Reply(new IdentityLoginResponseModel
                {
                    Success = true,
                    AccountId = c.AccessCode,
                    TransactionId = c.TransactionId,
                    CustomerId = customer.CustomerId,
                    PackageId = c.PackageId,
                    CaseStepId = c.CaseStepId,
                    MobileConfigDto = journey,
                    StartModuleIdentifier = c.Finished ? null : c.Statuses.LastOrDefault()?.ModuleIdentifier,
                    MinSpaceInMbForPhoto = store.Data.MinSpaceInMbForPhoto
                }, true);
            }
        }

        /// <summary>
        /// Records the module reached, in order.
        /// </summary>
        private static async Task<IResult> UpdateStatus(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<IdentityUpdateStatusModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            if (c == null)
            {
                return Wire.Fail<BaseResponseModel>(error);
            }

            lock (c.Sync)
            {
                c.Statuses.Add(model);
            }

            return Wire.Ok(new BaseResponseModel());
        }

        /// <summary>
        /// Keeps the device position.
        /// </summary>
        private static async Task<IResult> UpdateDeviceAddress(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<IdentityUpdateDeviceAddressModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            if (c == null)
            {
                return Wire.Fail<BaseResponseModel>(error);
            }

            lock (c.Sync)
            {
                c.Position = new DevicePosition
                {
                    Lat = model.DeviceLat,
                    Lng = model.DeviceLng
                };
            }

            return Wire.Ok(new BaseResponseModel());
        }

        /// <summary>
        /// The code in a "{code}login-init" header.
        /// </summary>
        private static string HintCode(HttpRequest request)
        {
            var header = Wire.Header(request, Wire.CodeHeader) ?? string.Empty;
            var code = header.EndsWith(LoginInitSuffix, StringComparison.OrdinalIgnoreCase) ? header.Substring(0, header.Length - LoginInitSuffix.Length) : header;
            return CaseStore.NormaliseCode(code);
        }

        /// <summary>
        /// A login error: Success false with its LoginErrorType.
        /// </summary>
        private static IResult LoginError(IdentityLoginResponseErrorType type, string message)
        {
            return Wire.Reply(new IdentityLoginResponseModel { LoginErrorType = type, Success = false, ReturnCode = ReturnCodes.ServerError, Messages = new List<string> { message } });
        }

        /// <summary>
        /// Compares dotted versions part by part (missing parts are 0); an unreadable version is
        /// never below.
        /// </summary>
        private static bool IsBelow(string version, string minimum)
        {
            static int[] Parts(string v) => v?.Split('.').Select(x => int.TryParse(x, out var n) ? n : -1).ToArray();
            var a = Parts(version);
            var b = Parts(minimum);
            if (a == null || b == null || a.Contains(-1) || b.Contains(-1))
            {
                return false;
            }

            for (var i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                var x = i < a.Length ? a[i] : 0;
                var y = i < b.Length ? b[i] : 0;
                if (x != y)
                {
                    return x < y;
                }
            }

            return false;
        }
    }
}

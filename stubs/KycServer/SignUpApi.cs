// Stand-in for the KYC backend: the sign-up calls (a journey for a user without an access code, the
// case it opens, and the new access code made for it).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using TALNEVEX.Mobile.Core;
using TALNEVEX.Mobile.Core.Models;

namespace KycServer
{
    /// <summary>
    /// signup/*. The time-based code "{prefix}|{3 chars}" is checked on every call; state is kept
    /// by CaseCommonId, since the code changes every minute.
    /// </summary>
    internal static class SignUpApi
    {
        public static void Map(WebApplication app, CaseStore store)
        {
            app.Post("/api/signup/get-journey", x => GetJourney(x, store));
            app.Post("/api/signup/get-data", x => GetData(x, store));
            app.Post("/api/signup/submit", x => Submit(x, store));
            app.Post("/api/signup/query", x => Query(x, store));
            app.Post("/api/signup/generate-access-code", x => GenerateAccessCode(x, store));
        }

        /// <summary>
        /// The customer's sign-up journey (it holds the SignUpFinishModule).
        /// </summary>
        private static async Task<IResult> GetJourney(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<BaseModel>(context.Request);
            var customer = Customer(context.Request, model, store, out var error);
            if (customer == null)
            {
                return Wire.Fail<IdentityLoginResponseModel>(error);
            }

            var data = store.Data.Customers[customer];
            return Wire.Reply(new IdentityLoginResponseModel
            {
                Success = true,
                CustomerId = data.CustomerId,
                MobileConfigDto = Wire.Copy(data.Journeys[data.SignUpJourney]),
                MinSpaceInMbForPhoto = store.Data.MinSpaceInMbForPhoto
            }, true);
        }

        /// <summary>
        /// The sign-up form's fields.
        /// </summary>
        private static async Task<IResult> GetData(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<FormDataGetDataModel>(context.Request);
            return Customer(context.Request, model, store, out var error) == null
                ? Wire.Fail<FormDataGetDataResponseModel>(error)
                : Wire.Ok(new FormDataGetDataResponseModel { Fields = FormApi.GroupFields(store, model, null) });
        }

        /// <summary>
        /// Opens a case for the answers; it is ready after the data's delay.
        /// </summary>
        private static async Task<IResult> Submit(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<SignUpSubmitModel>(context.Request);
            var customer = Customer(context.Request, model, store, out var error);
            var messages = customer == null ? new List<string> { error } : FormApi.Check(store, model.Fields);
            if (messages.Count > 0)
            {
                return Wire.Fail<SignUpSubmitResponseModel>(messages.ToArray());
            }

            var answers = model.Fields.Where(x => x.Identifier != null).GroupBy(x => x.Identifier).ToDictionary(x => x.Key, x => x.Last().Value ?? string.Empty);
            return Wire.Ok(new SignUpSubmitResponseModel { CaseCommonId = store.NewSignUp(customer, answers).CaseCommonId });
        }

        /// <summary>
        /// Whether the case is ready.
        /// </summary>
        private static async Task<IResult> Query(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<SignUpQueryModel>(context.Request);
            var signUp = SignUp(context.Request, model, model.CaseCommonId, store, out var error);
            return signUp == null
                ? Wire.Fail<SignUpQueryResponseModel>(error)
                : Wire.Ok(new SignUpQueryResponseModel { IsReady = DateTime.UtcNow >= signUp.ReadyAtUtc });
        }

        /// <summary>
        /// Makes (once) the ready case's access code, whose login opens the follow-up journey, writes
        /// the email that would carry it to standard output, and answers the "no mobile session" return code.
        /// </summary>
        private static async Task<IResult> GenerateAccessCode(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<GenerateAccessCodeModel>(context.Request);
            var signUp = SignUp(context.Request, model, model.CaseCommonId, store, out var error);
            if (signUp == null || DateTime.UtcNow < signUp.ReadyAtUtc)
            {
                return Wire.Fail<GenerateAccessCodeResponseModel>(error ?? "The sign-up is not ready yet.");
            }

            lock (signUp)
            {
                if (signUp.GeneratedAccessCode == null)
                {
                    signUp.GeneratedAccessCode = store.NewCode(signUp);
                    Console.WriteLine($"Email to {signUp.Answers.GetValueOrDefault("Email")}: your access code is {signUp.GeneratedAccessCode}");
                }
            }

            return Wire.Ok(new GenerateAccessCodeResponseModel { ReturnCode = ReturnCodes.NoMobileSession });
        }

        /// <summary>
        /// The customer key when the sign-up code is valid for the customer identifier (its salt)
        /// and the customer has a sign-up journey; otherwise null and why.
        /// </summary>
        private static string Customer(HttpRequest request, BaseModel model, CaseStore store, out string error)
        {
            var code = Wire.Header(request, Wire.CodeHeader) ?? model.AccessCode ?? string.Empty;
            var customerIdentifier = Wire.Header(request, Wire.CustomerHeader) ?? model.CustomerIdentifier;
            var customer = store.Data.CustomerKey(customerIdentifier);
            error = null;
            if (!code.Contains('|') || !SignUpHelper.ValidateAccessCode(code, customerIdentifier))
            {
                error = $"The sign-up code '{code}' is not valid.";
            }
            else if (store.Data.Customers[customer].SignUpJourney == null)
            {
                error = $"{customerIdentifier} has no sign-up.";
            }

            return error == null ? customer : null;
        }

        /// <summary>
        /// The sign-up case of the id, when the code is valid and the case is the customer's.
        /// </summary>
        private static SignUpCase SignUp(HttpRequest request, BaseModel model, long caseCommonId, CaseStore store, out string error)
        {
            var customer = Customer(request, model, store, out error);
            if (customer == null)
            {
                return null;
            }

            if (!store.SignUps.TryGetValue(caseCommonId, out var signUp) || signUp.CustomerIdentifier != customer)
            {
                error = $"There is no sign-up {caseCommonId}.";
                return null;
            }

            return signUp;
        }
    }
}

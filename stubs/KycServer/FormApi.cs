// Stand-in for the KYC backend: the form calls (data forms, forms feeding a document, and the
// documents to agree to, rendered as PDFs).
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;

namespace KycServer
{
    /// <summary>
    /// formdata/*, formdatadocument/* and formdocument/*.
    /// </summary>
    internal static class FormApi
    {
        private static readonly Regex Marker = new Regex(@"\{(\w+)\}");

        public static void Map(WebApplication app, CaseStore store)
        {
            app.Post("/api/formdata/get-data", x => GetData(x, store));
            app.Post("/api/formdata/validate-field", x => ValidateField(x, store));
            app.Post("/api/formdata/submit", x => Submit(x, store));
            app.Post("/api/formdatadocument/get-data", x => DocumentGetData(x, store));
            app.Post("/api/formdatadocument/submit", x => DocumentSubmit(x, store));
            app.Post("/api/formdocument/preview", x => Preview(x, store));
            app.Post("/api/formdocument/submit", x => FormDocumentSubmit(x, store));
        }

        /// <summary>
        /// The group's fields (or the fields sent, when no group is named) with the values the
        /// code already holds; fails for a group it does not hold.
        /// </summary>
        private static async Task<IResult> GetData(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<FormDataGetDataModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out _);
            if (!string.IsNullOrEmpty(model.GroupIdentifier) && !store.Data.FormGroups.ContainsKey(model.GroupIdentifier))
            {
                return Wire.Fail<FormDataGetDataResponseModel>($"There is no form group '{model.GroupIdentifier}'.");
            }

            return Wire.Ok(new FormDataGetDataResponseModel { Fields = GroupFields(store, model, c) });
        }

        /// <summary>
        /// Copies of a group's fields (or of the fields sent), filled from the case's answers when
        /// there is a case.
        /// </summary>
        internal static IList<FormDataFieldModel> GroupFields(CaseStore store, FormDataGetDataModel model, CaseState c)
        {
            var fields = string.IsNullOrEmpty(model.GroupIdentifier)
                ? model.Fields ?? new List<FormDataFieldModel>()
                : Wire.Copy(store.Data.FormGroups.GetValueOrDefault(model.GroupIdentifier)) ?? new List<FormDataFieldModel>();
            if (c != null)
            {
                lock (c.Sync)
                {
                    foreach (var field in fields.Where(x => c.Answers.ContainsKey(x.Identifier ?? string.Empty)))
                    {
                        field.Value = c.Answers[field.Identifier];
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Runs the named validator on the value.
        /// </summary>
        private static async Task<IResult> ValidateField(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<FormDataValidateFieldModel>(context.Request);
            var error = Validate(store, model.FieldValidator, model.Value, model.Name);
            return Wire.Ok(new FormDataValidateFieldResponseModel { IsValid = error == null, Error = error });
        }

        /// <summary>
        /// Null when the value passes the validator (an empty value always does), else the error.
        /// </summary>
        internal static string Validate(CaseStore store, string validatorName, string value, string fieldName)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            if (!store.Data.Validators.TryGetValue(validatorName ?? string.Empty, out var validator))
            {
                return $"Unknown validator '{validatorName}' for {fieldName}.";
            }

            if (validator.Regex != null && !Regex.IsMatch(value.Trim(), validator.Regex))
            {
                return validator.Error;
            }

            if (validator.MinAgeYears.HasValue)
            {
                if (!Wire.TryParseDate(value, out var date))
                {
                    return $"{fieldName}: enter a date as dd/MM/yyyy.";
                }

                if (date.AddYears(validator.MinAgeYears.Value) > DateTime.Today)
                {
                    return validator.Error;
                }
            }

            return null;
        }

        /// <summary>
        /// The mandatory fields left blank and the validators failed, as messages.
        /// </summary>
        internal static List<string> Check(CaseStore store, IEnumerable<FormDataFieldModel> fields)
        {
            var messages = new List<string>();
            foreach (var field in fields.Where(x => !x.IsHidden && !x.IsReadonly))
            {
                if (field.IsMandatory && string.IsNullOrWhiteSpace(field.Value))
                {
                    messages.Add($"{field.Name ?? field.Identifier} is required.");
                }
                else if (!string.IsNullOrEmpty(field.FieldValidator))
                {
                    var error = Validate(store, field.FieldValidator, field.Value, field.Name ?? field.Identifier);
                    if (error != null)
                    {
                        messages.Add(error);
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Checks the fields again, keeps them as the case's properties, gives a package if there
        /// is none, and returns the date of birth the data's field holds.
        /// </summary>
        private static async Task<IResult> Submit(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<FormDataSubmitModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            if (c == null)
            {
                return Wire.Fail<FormDataSubmitResponseModel>(error);
            }

            var messages = Check(store, model.Fields);
            if (messages.Count > 0)
            {
                return Wire.Fail<FormDataSubmitResponseModel>(messages.ToArray());
            }

            lock (c.Sync)
            {
                foreach (var field in model.Fields.Where(x => x.Identifier != null))
                {
                    c.Answers[field.Identifier] = field.Value ?? string.Empty;
                }

                if (c.PackageId <= 0)
                {
                    c.PackageId = store.NewPackageId();
                }

                var birthField = model.Fields.FirstOrDefault(x => string.Equals(x.Identifier, store.Data.BirthDateField, StringComparison.OrdinalIgnoreCase));
                if (Wire.TryParseDate(birthField?.Value, out _))
                {
                    c.BirthDate = birthField.Value.Trim();
                }

                return Wire.Ok(new FormDataSubmitResponseModel { PackageId = c.PackageId, BirthDate = birthField == null ? null : c.BirthDate });
            }
        }

        /// <summary>
        /// The current FormDataDocument module's layout (when NeedFillData) and always the values
        /// held for its fields.
        /// </summary>
        private static async Task<IResult> DocumentGetData(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<FormDataDocumentGetDataModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            if (c == null)
            {
                return Wire.Fail<FormDataDocumentGetDataResponseModel>(error);
            }

            lock (c.Sync)
            {
                var moduleIds = store.JourneyOf(c).Modules.OfType<FormDataDocumentModuleModel>().Select(x => x.ModuleIdentifier).ToList();
                var last = c.Statuses.LastOrDefault()?.ModuleIdentifier;
                var moduleId = moduleIds.Contains(last) ? last : moduleIds.FirstOrDefault(x => !c.SubmittedModules.Contains(x)) ?? moduleIds.LastOrDefault();
                if (moduleId == null || !store.Data.FormDataDocuments.TryGetValue(moduleId, out var layout))
                {
                    return Wire.Fail<FormDataDocumentGetDataResponseModel>("This journey has no form for a document.");
                }

                var held = c.DocumentValues.GetValueOrDefault(layout.DocumentIdentifier ?? string.Empty);
                var values = new Dictionary<string, string>();
                foreach (var field in layout.Fields)
                {
                    var value = held?.GetValueOrDefault(field.Identifier) ?? c.Answers.GetValueOrDefault(field.Identifier);
                    if (value != null)
                    {
                        values[field.Identifier] = value;
                    }
                }

                var reply = new FormDataDocumentGetDataResponseModel { FieldVals = values };
                if (model.NeedFillData)
                {
                    var copy = Wire.Copy(layout);
                    foreach (var field in copy.Fields.Where(x => values.ContainsKey(x.Identifier)))
                    {
                        field.Value = values[field.Identifier];
                    }

                    reply.Fields = copy.Fields;
                    reply.HeadTexts = copy.HeadTexts ?? new List<string>();
                    reply.BodyTexts = copy.BodyTexts ?? new List<string>();
                    reply.SaveFieldIdentifiers = copy.SaveFieldIdentifiers ?? new List<string>();
                    reply.DocumentIdentifier = copy.DocumentIdentifier;
                    reply.NeedSign = copy.NeedSign;
                    reply.OptOutField = copy.OptOutField;
                    reply.FieldHelpModels = copy.FieldHelpModels ?? new List<FormDataDocumentConfigHelpModel>();
                }

                return Wire.Ok(reply);
            }
        }

        /// <summary>
        /// Keeps the values per DocumentIdentifier (only the opt-out field's when opted out) and
        /// moves the case on one step.
        /// </summary>
        private static async Task<IResult> DocumentSubmit(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<FormDataDocumentSubmitModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            var module = model.ModuleModel;
            if (c == null || module?.Fields == null)
            {
                return Wire.Fail<FormDataDocumentSubmitResponseModel>(error ?? "No form was sent.");
            }

            var messages = model.IsOptOut ? new List<string>() : Check(store, module.Fields);
            if (messages.Count > 0)
            {
                return Wire.Fail<FormDataDocumentSubmitResponseModel>(messages.ToArray());
            }

            lock (c.Sync)
            {
                c.DocumentValues[module.DocumentIdentifier ?? module.ModuleIdentifier ?? string.Empty] = module.Fields
                    .Where(x => x.Identifier != null)
                    .ToDictionary(x => x.Identifier, x => !model.IsOptOut || x.Identifier == module.OptOutField ? x.Value ?? string.Empty : string.Empty, StringComparer.OrdinalIgnoreCase);
                c.SubmittedModules.Add(module.ModuleIdentifier);
                c.CaseStepId++;
                return Wire.Ok(new FormDataDocumentSubmitResponseModel { CaseStepId = c.CaseStepId });
            }
        }

        /// <summary>
        /// The PDF of one document, filled with the values sent.
        /// </summary>
        private static async Task<IResult> Preview(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<FormDocumentPreviewModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            if (c == null)
            {
                return Wire.Fail<BaseResponseModel>(error);
            }

            var pdf = Render(store, c, model.Identifier, model.DocumentFieldsDic, model.SpecialFields);
            return pdf == null ? Wire.Fail<BaseResponseModel>($"No document '{model.Identifier}'.") : Results.Bytes(pdf, "application/pdf");
        }

        /// <summary>
        /// Renders and keeps every document agreed to, and moves the case on one step.
        /// </summary>
        private static async Task<IResult> FormDocumentSubmit(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<FormDocumentSubmitModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            if (c == null)
            {
                return Wire.Fail<FormDocumentSubmitResponseModel>(error);
            }

            var missing = model.Documents.Where(x => !store.Data.Templates.ContainsKey(x.Identifier ?? string.Empty)).Select(x => $"No document '{x.Identifier}'.").ToArray();
            if (missing.Length > 0 || model.Documents.Count == 0)
            {
                return Wire.Fail<FormDocumentSubmitResponseModel>(missing.Length > 0 ? missing : new[] { "No documents were sent." });
            }

            var pdfs = model.Documents.Select(x => (Document: x, Bytes: Render(store, c, x.Identifier, model.DocumentFieldsDic, model.SpecialFields))).ToList();
            lock (c.Sync)
            {
                c.CaseStepId++;
                foreach (var (document, bytes) in pdfs)
                {
                    var path = Path.Combine(store.Folder(c.AccessCode, "pdf"), $"{CaseStore.SafeName(document.Identifier)}-{c.CaseStepId}.pdf");
                    File.WriteAllBytes(path, bytes);
                    c.Pdfs.Add(new GeneratedPdf { Identifier = document.Identifier, Name = document.Name, StepName = model.StepName, NeedSign = model.NeedSign, CaseStepId = c.CaseStepId, Path = path });
                }

                return Wire.Ok(new FormDocumentSubmitResponseModel { CaseStepId = c.CaseStepId });
            }
        }

        /// <summary>
        /// The template filled from the case's answers and documents and, over those, the fields
        /// sent for every document; a line is dropped when its special field says so. Null when
        /// there is no such template.
        /// </summary>
        private static byte[] Render(CaseStore store, CaseState c, string identifier, IDictionary<string, IList<FormDataFieldModel>> sent, IList<FormDocumentSpecialField> specialFields)
        {
            if (!store.Data.Templates.TryGetValue(identifier ?? string.Empty, out var template))
            {
                return null;
            }

            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            lock (c.Sync)
            {
                foreach (var pair in c.Answers.Concat(c.DocumentValues.Values.SelectMany(x => x)))
                {
                    values[pair.Key] = pair.Value;
                }
            }

            foreach (var field in (sent ?? new Dictionary<string, IList<FormDataFieldModel>>()).Values.SelectMany(x => x).Where(x => x.Identifier != null))
            {
                values[field.Identifier] = field.Value ?? string.Empty;
            }

            var lines = new List<string>();
            foreach (var line in template.Lines)
            {
                var markers = Marker.Matches(line).Select(x => x.Groups[1].Value).ToList();
                var dropped = (specialFields ?? new List<FormDocumentSpecialField>()).Any(x => markers.Contains(x.Identifier) && IsDropped(x.Action, values.GetValueOrDefault(x.Identifier)));
                if (!dropped)
                {
                    lines.Add(Marker.Replace(line, x => values.GetValueOrDefault(x.Groups[1].Value) ?? string.Empty));
                }
            }

            return PdfRenderer.Render(template.Title, lines, $"Access code {c.AccessCode}, {DateTime.Now.ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture)}");
        }

        private static bool IsDropped(FormDocumentSpecialFieldAction action, string value)
        {
            var isBool = bool.TryParse(value, out var flag);
            return action switch
            {
                FormDocumentSpecialFieldAction.RemoveIfEmpty => string.IsNullOrWhiteSpace(value),
                FormDocumentSpecialFieldAction.RemoveIfTrue => isBool && flag,
                _ => value == string.Empty || isBool && !flag
            };
        }
    }
}

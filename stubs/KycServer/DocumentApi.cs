// Stand-in for the KYC backend: the document calls (package, photo and video uploads, identity
// check, teleprompter script, finish). Files are kept for real under the state folder.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;

namespace KycServer
{
    /// <summary>
    /// document/*.
    /// </summary>
    internal static class DocumentApi
    {
        public static void Map(WebApplication app, CaseStore store)
        {
            app.Post("/api/document/create-package", x => CreatePackage(x, store));
            app.Post("/api/document/submit", x => Submit(x, store));
            app.Post("/api/document/identity-upload-and-verify-and-submit", x => IdentityUploadAndVerifyAndSubmit(x, store));
            app.Post("/api/document/tele-prompter-video-get-data", x => TelePrompterVideoGetData(x, store));
            app.Post("/api/document/upload", x => Upload(x, store));
            app.Post("/api/document/upload-process", x => UploadProcess(x, store));
            app.Post("/api/document/finish", x => Finish(x, store));
        }

        /// <summary>
        /// One package per code, made at the first call; keeps the person sent.
        /// </summary>
        private static async Task<IResult> CreatePackage(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<DocumentCreatePackageModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            if (c == null)
            {
                return Wire.Fail<DocumentCreatePackageResponseModel>(error);
            }

            lock (c.Sync)
            {
                if (c.PackageId <= 0)
                {
                    c.PackageId = store.NewPackageId();
                }

                c.Person = model;
                return Wire.Ok(new DocumentCreatePackageResponseModel { PackageId = c.PackageId });
            }
        }

        /// <summary>
        /// Keeps a JPEG, PNG, PDF or MP4 file under the package and module.
        /// </summary>
        private static async Task<IResult> Submit(HttpContext context, CaseStore store)
        {
            var (bytes, model) = await ReadMultipart<DocumentSubmitModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            if (c == null)
            {
                return Wire.Fail<BaseResponseModel>(error);
            }

            var kind = Sniff(bytes);
            if (kind == null)
            {
                return Wire.Fail<BaseResponseModel>(bytes.Length == 0 ? "The file is empty." : "The file is not a JPEG, PNG, PDF or MP4 file.");
            }

            Keep(store, c, model, kind, x => File.WriteAllBytes(x, bytes), false);
            return Wire.Ok(new BaseResponseModel());
        }

        /// <summary>
        /// Checks that the photo is an image of at least the minimum size, that the code has an
        /// identity on record, and that a name or date of birth sent is the holder's; keeps the
        /// photo when all pass.
        /// </summary>
        private static async Task<IResult> IdentityUploadAndVerifyAndSubmit(HttpContext context, CaseStore store)
        {
            var (bytes, model) = await ReadMultipart<DocumentIdentityUploadAndVerifyModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            if (c == null)
            {
                return Wire.Fail<BaseResponseModel>(error);
            }

            var messages = new List<string>();
            var kind = Sniff(bytes);
            var size = kind == "jpg" || kind == "png" ? ImageSize(bytes) : null;
            if (size == null)
            {
                messages.Add("The photo could not be read as a JPEG or PNG image.");
            }
            else if (size.Value.Width < store.Data.MinIdentityImageWidth || size.Value.Height < store.Data.MinIdentityImageHeight)
            {
                messages.Add($"The photo is {size.Value.Width}x{size.Value.Height} pixels; at least {store.Data.MinIdentityImageWidth}x{store.Data.MinIdentityImageHeight} is needed.");
            }

            var person = c.Record.Identity;
            if (person == null)
            {
                messages.Add("There is no identity on record for this access code.");
            }
            else
            {
                if ((model.FirstName != null || model.LastName != null) && (!Same(model.FirstName, person.FirstName) || !Same(model.LastName, person.LastName)))
                {
                    messages.Add("The name on the document does not match our records.");
                }

                if (model.DateOfBirth != default && (!Wire.TryParseDate(person.DateOfBirth, out var birthDate) || model.DateOfBirth.Date != birthDate))
                {
                    messages.Add("The date of birth on the document does not match our records.");
                }
            }

            lock (c.Sync)
            {
                c.IdentityChecks.Add(new IdentityCheck { ModuleIdentifier = model.ModuleIdentifier, Passed = messages.Count == 0, Messages = messages });
            }

            if (messages.Count > 0)
            {
                return Wire.Fail<BaseResponseModel>(messages.ToArray());
            }

            Keep(store, c, model, kind, x => File.WriteAllBytes(x, bytes), true);
            return Wire.Ok(new BaseResponseModel());
        }

        /// <summary>
        /// The consent text and the prompts of the current (or first) teleprompter module, the
        /// customer's details filled in (in bold), each prompt with a new message id.
        /// </summary>
        private static async Task<IResult> TelePrompterVideoGetData(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<BaseModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            if (c == null)
            {
                return Wire.Fail<DocumentTelePrompterVideoGetDataResponseModel>(error);
            }

            lock (c.Sync)
            {
                var modules = store.JourneyOf(c).Modules.OfType<DocumentUploadTelePrompterVideoModuleModel>().ToList();
                var last = c.Statuses.LastOrDefault()?.ModuleIdentifier;
                var module = modules.FirstOrDefault(x => x.ModuleIdentifier == last) ?? modules.FirstOrDefault();
                if (module == null || !store.Data.TelePrompterScripts.TryGetValue(module.ModuleIdentifier, out var script))
                {
                    return Wire.Fail<DocumentTelePrompterVideoGetDataResponseModel>("This journey has no video statement.");
                }

                var values = PersonValues(c);
                var reply = new DocumentUploadTelePrompterVideoModuleModel
                {
                    ModuleIdentifier = module.ModuleIdentifier,
                    ConsentText = script.ConsentText,
                    ConsentTextModel = TextModel(null, script.ConsentText, values)
                };
                foreach (var prompt in script.Prompts)
                {
                    var text = TextModel(prompt.Action, prompt.Text, values);
                    text.JourneyVideoMessageId = store.NewMessageId();
                    c.IssuedMessages[text.JourneyVideoMessageId] = string.Concat(text.TextItemModels.Select(x => x.Text));
                    reply.TextModels.Add(text);
                }

                return Wire.Ok(new DocumentTelePrompterVideoGetDataResponseModel { ModuleModel = reply });
            }
        }

        /// <summary>
        /// The file uploader's call: the file part only, the model in the "model" header. Keeps the
        /// file aside until upload-process.
        /// </summary>
        private static async Task<IResult> Upload(HttpContext context, CaseStore store)
        {
            var model = JsonConvert.DeserializeObject<DocumentSubmitModel>(Wire.Header(context.Request, "model") ?? "{}");
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            if (c == null)
            {
                return Wire.Fail<DocumentUploadResponseModel>(error);
            }

            var file = (await context.Request.ReadFormAsync()).Files["file"];
            if (file == null || file.Length == 0)
            {
                return Wire.Fail<DocumentUploadResponseModel>("No file was sent.");
            }

            var tempFilePath = Guid.NewGuid().ToString("N");
            var path = Path.Combine(store.Folder(c.AccessCode, "tmp"), tempFilePath);
            using (var stream = File.Create(path))
            {
                await file.CopyToAsync(stream);
            }

            lock (c.Sync)
            {
                c.TempUploads[tempFilePath] = path;
            }

            var request = context.Request;
            return Wire.Ok(new DocumentUploadResponseModel
            {
                TempFilePath = tempFilePath,
                UploadProcessUrl = $"{request.Scheme}://{request.Host}/api/document/upload-process"
            });
        }

        /// <summary>
        /// Moves the uploaded video into the package once it is an MP4.
        /// </summary>
        private static async Task<IResult> UploadProcess(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<DocumentSubmitModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            if (c == null)
            {
                return Wire.Fail<BaseResponseModel>(error);
            }

            string temp;
            lock (c.Sync)
            {
                temp = c.TempUploads.GetValueOrDefault(model.TempFilePath ?? string.Empty);
            }

            if (temp == null || !File.Exists(temp))
            {
                return Wire.Fail<BaseResponseModel>("No uploaded file has this TempFilePath.");
            }

            var head = new byte[12];
            using (var stream = File.OpenRead(temp))
            {
                stream.ReadAtLeast(head, head.Length, false);
            }

            if (Sniff(head) != "mp4")
            {
                return Wire.Fail<BaseResponseModel>("The video is not an MP4 file.");
            }

            Keep(store, c, model, "mp4", x => File.Move(temp, x), false);
            lock (c.Sync)
            {
                c.TempUploads.Remove(model.TempFilePath);
            }

            return Wire.Ok(new BaseResponseModel());
        }

        /// <summary>
        /// Closes the case when the package is the code's, enough documents arrived and every
        /// required upload module has one.
        /// </summary>
        private static async Task<IResult> Finish(HttpContext context, CaseStore store)
        {
            var model = await Wire.Read<DocumentFinishModel>(context.Request);
            var c = Wire.Authenticate(store, context.Request, model.AccessCode, out var error);
            if (c == null)
            {
                return Wire.Fail<BaseResponseModel>(error);
            }

            lock (c.Sync)
            {
                var messages = new List<string>();
                if (model.PackageId != c.PackageId)
                {
                    messages.Add($"Package {model.PackageId} does not belong to this access code.");
                }

                var stored = c.Documents.Select(x => x.ModuleIdentifier).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                if (stored.Count < model.MinimumDocumentCount)
                {
                    messages.Add($"{model.MinimumDocumentCount} documents were expected but {stored.Count} arrived.");
                }

                messages.AddRange(store.JourneyOf(c).Modules
                    .Where(x => x.ModuleType == ModuleType.DocumentUpload && !x.IsSkipable && !stored.Contains(x.ModuleIdentifier, StringComparer.OrdinalIgnoreCase))
                    .Select(x => $"{x.Title ?? x.ModuleIdentifier} has not been uploaded."));
                if (messages.Count > 0)
                {
                    return Wire.Fail<BaseResponseModel>(messages.ToArray());
                }

                c.Finished = true;
            }

            return Wire.Ok(new BaseResponseModel());
        }

        /// <summary>
        /// The "file" part's bytes (empty when missing) and the model from the "model" part (a
        /// file part named model.json, or a plain value).
        /// </summary>
        private static async Task<(byte[] Bytes, T Model)> ReadMultipart<T>(HttpRequest request)
        {
            var form = await request.ReadFormAsync();
            var bytes = await ReadAll(form.Files["file"]);
            var modelPart = form.Files["model"];
            var json = modelPart != null ? System.Text.Encoding.UTF8.GetString(await ReadAll(modelPart)) : form["model"].ToString();
            return (bytes, JsonConvert.DeserializeObject<T>(json));
        }

        private static async Task<byte[]> ReadAll(IFormFile file)
        {
            using var memory = new MemoryStream();
            if (file != null)
            {
                await file.CopyToAsync(memory);
            }

            return memory.ToArray();
        }

        /// <summary>
        /// Writes a file under {code}/files/{package}/{module}/{guid}.{kind} once per Guid and
        /// records it (with its video messages).
        /// </summary>
        private static void Keep(CaseStore store, CaseState c, DocumentSubmitModel model, string kind, Action<string> write, bool verified)
        {
            lock (c.Sync)
            {
                if (!string.IsNullOrEmpty(model.Guid) && c.Documents.Any(x => x.Guid == model.Guid))
                {
                    return;
                }

                if (c.PackageId <= 0)
                {
                    c.PackageId = store.NewPackageId();
                }

                var guid = string.IsNullOrEmpty(model.Guid) ? Guid.NewGuid().ToString() : model.Guid;
                var module = model.ModuleIdentifier ?? "document";
                var path = Path.Combine(store.Folder(c.AccessCode, "files", c.PackageId.ToString(), module), $"{CaseStore.SafeName(guid)}.{kind}");
                write(path);
                c.Documents.Add(new StoredDocument
                {
                    ModuleIdentifier = module,
                    Guid = guid,
                    Name = model.Name,
                    FileName = model.FileName,
                    Kind = kind,
                    Path = path,
                    PackageId = c.PackageId,
                    CaseStepId = model.CaseStepId,
                    NeedSign = model.NeedSign,
                    Verified = verified,
                    Messages = model.Messages
                });
                c.VideoMessages.AddRange(model.Messages ?? new List<DocumentSubmitMessageModel>());
            }
        }

        /// <summary>
        /// jpg, png, pdf or mp4 from the first bytes; null for anything else or nothing.
        /// </summary>
        private static string Sniff(byte[] b)
        {
            if (b.Length >= 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF)
            {
                return "jpg";
            }

            if (b.Length >= 8 && b.Take(8).SequenceEqual(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }))
            {
                return "png";
            }

            if (b.Length >= 4 && b[0] == '%' && b[1] == 'P' && b[2] == 'D' && b[3] == 'F')
            {
                return "pdf";
            }

            return b.Length >= 8 && b[4] == 'f' && b[5] == 't' && b[6] == 'y' && b[7] == 'p' ? "mp4" : null;
        }

        /// <summary>
        /// Width and height from a PNG's IHDR or a JPEG's start-of-frame segment; null when the
        /// header cannot be read.
        /// </summary>
        private static (int Width, int Height)? ImageSize(byte[] b)
        {
            static int Int16(byte[] x, int i) => (x[i] << 8) | x[i + 1];
            if (b[0] == 0x89)
            {
                return b.Length >= 24 ? ((Int16(b, 16) << 16) | Int16(b, 18), (Int16(b, 20) << 16) | Int16(b, 22)) : null;
            }

            var i = 2;
            while (i + 9 < b.Length && b[i] == 0xFF)
            {
                var marker = b[i + 1];
                if (marker == 0xFF || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8))
                {
                    i += marker == 0xFF ? 1 : 2;
                    continue;
                }

                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    return (Int16(b, i + 7), Int16(b, i + 5));
                }

                i += 2 + Int16(b, i + 2);
            }

            return null;
        }

        /// <summary>
        /// The customer's details for the prompts: the package's person, over it the identity
        /// record, over that the answers.
        /// </summary>
        private static Dictionary<string, string> PersonValues(CaseState c)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (c.Person != null)
            {
                values["FirstName"] = c.Person.FirstName;
                values["LastName"] = c.Person.LastName;
                values["DateOfBirth"] = c.Person.ToBirthdate().ToString(Wire.DateFormat, System.Globalization.CultureInfo.InvariantCulture);
            }

            if (c.Record.Identity != null)
            {
                values["FirstName"] = c.Record.Identity.FirstName;
                values["LastName"] = c.Record.Identity.LastName;
                values["DateOfBirth"] = c.Record.Identity.DateOfBirth;
            }

            foreach (var answer in c.Answers.Where(x => !string.IsNullOrEmpty(x.Value)))
            {
                values[answer.Key] = answer.Value;
            }

            return values;
        }

        /// <summary>
        /// A text split at its {FieldIdentifier} markers: the plain parts as they are, the filled
        /// values in bold.
        /// </summary>
        private static DocumentUploadTelePrompterVideoModuleTextModel TextModel(string action, string text, Dictionary<string, string> values)
        {
            var model = new DocumentUploadTelePrompterVideoModuleTextModel { Action = action };
            var parts = System.Text.RegularExpressions.Regex.Split(text ?? string.Empty, @"\{(\w+)\}");
            for (var i = 0; i < parts.Length; i++)
            {
                var isValue = i % 2 == 1;
                var part = isValue ? values.GetValueOrDefault(parts[i]) ?? string.Empty : parts[i];
                if (part.Length > 0)
                {
                    model.TextItemModels.Add(new DocumentUploadTelePrompterVideoModuleTextItemModel { Text = part, IsBold = isValue });
                }
            }

            return model;
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}

// Stands in for the app's backend: accounts, installations, profiles, groups, messages and the
// per-installation operation queues, all in memory, answering each uri the way the client reads it.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.IdentityModel.Tokens;

namespace ZaltaZo.Server
{
    /// <summary>
    /// The in-memory backend. Every request runs under one lock; pushes to the hub go out after it.
    /// Error codes are the client's: 1 invalid user, 5 incomplete installation, 6 repeated e-mail,
    /// 7 repeated user, 8 incomplete information, 9 user not found, 11 code not valid, 12 not authorised.
    /// </summary>
    public sealed class Backend
    {
        /// <summary>
        /// The administrator, who authorises e-mails when authorisation is required.
        /// </summary>
        public const string AdminKeyUser = "u5";

        /// <summary>
        /// Key the app encrypts passwords with (ActiveCrypt); needed to compare two encryptions of one password.
        /// </summary>
        public static string CryptKey { get; set; } = "CRYPT_KEY_PLACEHOLDER";

        /// <summary>
        /// How long a token from auth/login2 lasts.
        /// </summary>
        public static TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);

        const string Placeholder = "#KEYENTRYSERVER#";
        const int PageSize = 200;
        const string LibraryPath = "/library";
        static readonly string[] ProfileFields = { "KeyUserProfile", "Address", "Email", "BirthdayDate", "City", "Comments", "Country", "Description", "Name", "PhoneNumber1", "PhoneNumber2", "PhoneNumber3", "PhotoUser", "PostalCode", "Identifier", "Names", "Surnames" };
        static readonly JsonNodeOptions NodeOptions = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNamingPolicy = null };
        static readonly FileExtensionContentTypeProvider ContentTypes = new FileExtensionContentTypeProvider();

        enum Access { Anonymous, Token, Valid }

        sealed class Account
        {
            public string KeyUser = "", Identifier = "", Email = "", Password = "", Name1 = "", Name2 = "", Country = "", PhoneNumber1 = "", Tags = "", PhotoUser = "", Comments = "";
            public JsonNode? BirthdayDate;
            public bool Validated, SendMailNotification = true, SendNotification = true;
        }

        sealed class Install
        {
            public string Code = "", KeyUser = "", ValidationCode = "", Platform = "", Token = "";
            public bool Validated;
            public long LastKeyOp;
            public List<Op> Queue = new List<Op>();
            public List<Receipt> Receipts = new List<Receipt>();
        }

        sealed record Caller(Account Account, Install Install);

        sealed record Op(string KeyOp, string ObjectName, string TypeOperation, string IdTypeGroup, string JsonOperation, string KeyUserProfileAdmin, string Author)
        {
            [JsonIgnore] public List<string> Entries { get; init; } = new List<string>();
        }

        sealed record Receipt(string KeyEntryServer, string ObjectName, string KeyObject, int State);

        sealed class Entry
        {
            public string Author = "", Recipient = "", ObjectName = "", KeyObject = "";
            public bool Delivered, Read;
        }

        sealed class GroupRec
        {
            public string KeyGroup = "", KeyMembers = "", IdTypeGroup = "", Admin = "", Json = "", Themes = "";
            public bool IsPublic;
            public long Seq;
            public Dictionary<string, string> Annexes = new Dictionary<string, string>();
        }

        sealed class Fail : Exception
        {
            public Fail(string code) : base(code) { }
        }

        readonly object _gate = new object();
        readonly bool _requireAuthorisation;
        readonly IHubContext<ChatHub> _hub;
        readonly string _library;
        readonly SymmetricSecurityKey _jwtKey = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
        static readonly JwtSecurityTokenHandler Tokens = new JwtSecurityTokenHandler { MapInboundClaims = false };
        readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        readonly Dictionary<string, Install> _installs = new Dictionary<string, Install>();
        readonly Dictionary<string, JsonObject> _profiles = new Dictionary<string, JsonObject>();
        readonly HashSet<(string Profile, string KeyUser)> _holders = new HashSet<(string, string)>();
        readonly Dictionary<string, GroupRec> _groups = new Dictionary<string, GroupRec>();
        readonly Dictionary<string, Dictionary<string, string>> _members = new Dictionary<string, Dictionary<string, string>>();
        readonly Dictionary<string, List<(string Key, string Json)>> _messages = new Dictionary<string, List<(string, string)>>();
        readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();
        readonly HashSet<(string, string)> _blocks = new HashSet<(string, string)>();
        readonly Dictionary<(string, string), string> _permissions = new Dictionary<(string, string), string>();
        readonly HashSet<string> _authorised = new HashSet<string>();
        readonly List<(string Channel, string Message)> _pushes = new List<(string, string)>();
        long _lastUser, _lastInstall, _lastEntry, _lastSeq;

        /// <summary>
        /// A fresh, empty backend that pushes through hub and serves the image library of the
        /// folder library (one theme a subfolder).
        /// </summary>
        public Backend(bool requireAuthorisation, IHubContext<ChatHub> hub, string library)
        {
            _requireAuthorisation = requireAuthorisation;
            _hub = hub;
            _library = Path.GetFullPath(library);
        }

        /// <summary>
        /// Maps every uri the app posts to, and serves the library's files under /library.
        /// </summary>
        public void Map(WebApplication app)
        {
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(_library), RequestPath = LibraryPath });
            Post(app, "auth/login2", Access.Anonymous, Login2);
            Post(app, "user", Access.Anonymous, Register);
            Post(app, "user/Login", Access.Anonymous, Login);
            Post(app, "user/SendUserData", Access.Anonymous, SendUserData);
            Post(app, "user/ValidCode", Access.Token, ValidCode);
            Post(app, "user/registerauthorization", Access.Token, RegisterAuthorization);
            Post(app, "user/isauthorised", Access.Token, (c, b) => Reply(_authorised.Contains(c.Account.Email) || c.Account.KeyUser == AdminKeyUser ? "1" : "12"));
            Post(app, "user/AdminNewUser", Access.Valid, AdminNewUser);
            Post(app, "user/ValidEmail", Access.Valid, ValidEmail);
            Post(app, "user/UserChangedData", Access.Valid, UserChangedData);
            Post(app, "user/UpdateUserData", Access.Valid, UpdateUserData);
            Post(app, "user/SendEmailToMe", Access.Valid, (c, b) => { Outbox.Send(c.Account.Email, "Your data", S(b, "Description")); return new { }; });
            Post(app, "user/registerphone", Access.Valid, (c, b) => { c.Install.Platform = S(b, "Platform"); c.Install.Token = S(b, "Token"); return Reply(""); });
            Post(app, "user/getuserprofile", Access.Valid, GetUserProfile);
            Post(app, "user/ContactSearch", Access.Valid, ContactSearch);
            Post(app, "user/GetUsersFromProfile", Access.Valid, (c, b) => new { MessageError = "", Users = Holders(S(b, "Identifier")).Select(u => _profiles.GetValueOrDefault(u + "_1")).Where(p => p != null).ToList() });
            Post(app, "user/userprofileupdate", Access.Valid, ProfileUpdate);
            Post(app, "user/UserProfileDelete", Access.Valid, ProfileDelete);
            Post(app, "user/UserProfileDeleteFromUser", Access.Valid, ProfileDeleteFromUser);
            Post(app, "user/GroupSearch2", Access.Valid, GroupSearch);
            Post(app, "user/GetCountMembers", Access.Valid, (c, b) => Reply("", Members(S(b, "Identifier")).Values.Count(j => B(Parse(j), "Accepted")).ToString()));
            Post(app, "user/GetLibraryPelican", Access.Valid, (c, b) => Library(app.Urls.First().TrimEnd('/')));
            Post(app, "user/BlockUnlockUser", Access.Valid, BlockUnlock);
            Post(app, "user/SendPermisGroup", Access.Valid, SendPermis);
            Post(app, "user/operations", Access.Valid, Operations);
            Post(app, "user/OperationsProcessed", Access.Valid, (c, b) => { Ack(c.Install, L(b, "NextOperation")); return new { }; });
            Post(app, "user/ObjectRead", Access.Valid, ObjectRead);
            Post(app, "user/newGroup", Access.Valid, NewGroup);
            Post(app, "user/UpdateObjectMet", Access.Valid, UpdateObject);
            Post(app, "user/DeleteObjectMet", Access.Valid, DeleteObject);
            Post(app, "user/DeleteObjectMetAnnexe", Access.Valid, DeleteAnnexe);
            Post(app, "user/chatoperation", Access.Valid, ChatOperation);
            Post(app, "user/groupacceptance", Access.Valid, GroupAcceptance);
            Post(app, "user/ChangeAdmin", Access.Valid, ChangeAdmin);
            Post(app, "user/ChangeProfile", Access.Valid, ChangeProfile);
            Post(app, "user/UpdateGroupMembers", Access.Valid, UpdateGroupMembers);
        }

        void Post(WebApplication app, string uri, Access access, Func<Caller, JsonNode, object> handler)
        {
            app.MapPost("/" + uri, async (HttpContext ctx) =>
            {
                JsonNode body;
                try
                {
                    body = await JsonNode.ParseAsync(ctx.Request.Body, NodeOptions) ?? new JsonObject();
                }
                catch (JsonException)
                {
                    body = new JsonObject();
                }
                object reply;
                List<(string Channel, string Message)> pushes;
                lock (_gate)
                {
                    try
                    {
                        Caller? caller = access == Access.Anonymous ? null : Authenticate(ctx.Request.Headers.Authorization.ToString());
                        if (access != Access.Anonymous && caller == null)
                        {
                            return Results.StatusCode(401);
                        }
                        if (access == Access.Valid && !caller!.Install.Validated)
                        {
                            throw new Fail("5");
                        }
                        reply = handler(caller!, body);
                    }
                    catch (Fail fail)
                    {
                        reply = Results.Text(fail.Message, "text/plain", null, 400);
                    }
                    finally
                    {
                        pushes = _pushes.ToList();
                        _pushes.Clear();
                    }
                }
                foreach ((string channel, string message) in pushes)
                {
                    await _hub.Clients.Group(channel).SendAsync("ReceiveMessage", "server", message);
                }
                return reply as IResult ?? Results.Json(reply, JsonOptions);
            });
        }

        // ---- accounts ----

        object Login2(Caller _, JsonNode b)
        {
            if (_installs.TryGetValue(S(b, "CodeInstall"), out Install? ins) && ins.KeyUser == S(b, "KeyUser")
                && SamePassword(_accounts[ins.KeyUser].Password, S(b, "Password")))
            {
                return new { Token = IssueToken(ins) };
            }
            return Results.StatusCode(401);
        }

        object Register(Caller _, JsonNode b)
        {
            string identifier = S(b, "Identifier").Trim(), email = S(b, "Email").Trim().ToLowerInvariant(), password = S(b, "Password");
            if (email == "" || password == "")
            {
                return new { MessageError = "8" };
            }
            Install? ins = _installs.GetValueOrDefault(S(b, "CodeInstall"));
            Account? acc = ins != null && ins.KeyUser == S(b, "KeyUser") && !_accounts[ins.KeyUser].Validated ? _accounts[ins.KeyUser] : null;
            if (identifier == "")
            {
                // A new account gets a user name made from its e-mail; the reply hands it back.
                identifier = acc?.Identifier ?? NewIdentifier(email);
            }
            if (_accounts.Values.Any(a => a != acc && string.Equals(a.Identifier, identifier, StringComparison.OrdinalIgnoreCase)))
            {
                return new { MessageError = "7" };
            }
            if (_accounts.Values.Any(a => a != acc && a.Email == email))
            {
                return new { MessageError = "6" };
            }
            if (acc == null)
            {
                acc = new Account { KeyUser = "u" + ++_lastUser };
                _accounts[acc.KeyUser] = acc;
                ins = NewInstall(acc.KeyUser);
            }
            acc.Identifier = identifier;
            acc.Email = email;
            acc.Password = password;
            acc.Name1 = S(b, "Name1");
            acc.Name2 = S(b, "Name2");
            acc.Country = S(b, "Country");
            acc.PhoneNumber1 = S(b, "PhoneNumber1");
            acc.Tags = S(b, "Tags");
            acc.BirthdayDate = (b as JsonObject)?["BirthdayDate"]?.DeepClone();
            ins!.Platform = S(b, "Platform");
            ins.Token = S(b, "Token");
            string error = _requireAuthorisation && acc.KeyUser != AdminKeyUser && !_authorised.Contains(email) ? "12" : "";
            if (error == "")
            {
                SendCode(acc, ins, S(b, "TextCodeValidation"));
            }
            return UserReply(error, acc, ins);
        }

        object Login(Caller _, JsonNode b)
        {
            Account? acc = _accounts.Values.FirstOrDefault(a => string.Equals(a.Identifier, S(b, "Identifier").Trim(), StringComparison.OrdinalIgnoreCase));
            if (acc == null)
            {
                return new { MessageError = "9" };
            }
            if (!SamePassword(acc.Password, S(b, "Password")))
            {
                return new { MessageError = "1" };
            }
            if (_requireAuthorisation && acc.KeyUser != AdminKeyUser && !_authorised.Contains(acc.Email))
            {
                return new { MessageError = "12" };
            }
            Install ins = _installs.GetValueOrDefault(S(b, "CodeInstall")) is Install old && old.KeyUser == acc.KeyUser
                ? _installs[old.Code] = new Install { Code = old.Code, KeyUser = acc.KeyUser }
                : NewInstall(acc.KeyUser);
            ins.Platform = S(b, "Platform");
            ins.Token = S(b, "Token");
            SendCode(acc, ins, S(b, "TextCodeValidation"));
            return UserReply("", acc, ins);
        }

        string NewIdentifier(string email)
        {
            string name = new string(email.Split('@')[0].Where(char.IsLetterOrDigit).ToArray());
            name = name == "" ? "user" : name;
            string identifier = name;
            for (int i = 2; _accounts.Values.Any(a => string.Equals(a.Identifier, identifier, StringComparison.OrdinalIgnoreCase)); i++)
            {
                identifier = name + i;
            }
            return identifier;
        }

        object UserReply(string error, Account acc, Install ins)
        {
            // The code is mailed and also handed back: the app checks it at once, and the user types
            // the mailed one on the code page when that check didn't happen.
            return new
            {
                MessageError = error, acc.KeyUser, CodeInstall = ins.Code, ins.Platform, ins.Token, acc.Tags, acc.PhotoUser, acc.Name1, acc.Name2,
                acc.Identifier, acc.Email, acc.Country, acc.PhoneNumber1, acc.BirthdayDate, Code = ins.ValidationCode
            };
        }

        Install NewInstall(string keyUser)
        {
            Install ins = new Install { Code = "i" + ++_lastInstall, KeyUser = keyUser };
            _installs[ins.Code] = ins;
            return ins;
        }

        void SendCode(Account acc, Install ins, string text)
        {
            if (ins.ValidationCode == "")
            {
                ins.ValidationCode = RandomNumberGenerator.GetInt32(1000, 10000).ToString();
            }
            Outbox.Send(acc.Email, "Validation code for " + acc.Identifier, (text + " Code: ").TrimStart() + ins.ValidationCode);
        }

        object ValidCode(Caller c, JsonNode b)
        {
            string[] texts = S(b, "TextCodeValidation").Split(',');
            if (B(b, "ReSendCode"))
            {
                SendCode(c.Account, c.Install, string.Join(",", texts.SkipLast(4)));
                return Reply("");
            }
            if (c.Install.Validated)
            {
                return Reply("");
            }
            if (c.Install.ValidationCode == "" || S(b, "Code").Trim() != c.Install.ValidationCode)
            {
                return Reply("11");
            }
            c.Install.Validated = true;
            Account acc = c.Account;
            if (!acc.Validated)
            {
                // First validation of the account: its four profiles and its personal group.
                acc.Validated = true;
                acc.PhotoUser = S(b, "PhotoUser");
                for (int k = 1; k <= 4; k++)
                {
                    _profiles[acc.KeyUser + "_" + k] = new JsonObject
                    {
                        ["KeyUserProfile"] = acc.KeyUser + "_" + k,
                        ["Name"] = texts.Length >= 5 ? texts[texts.Length - 5 + k] : "",
                        ["Description"] = (acc.Name1 + " " + acc.Name2).Trim(),
                        ["Names"] = acc.Name1,
                        ["Surnames"] = acc.Name2,
                        ["Identifier"] = acc.Identifier,
                        ["Country"] = acc.Country,
                        ["PhotoUser"] = acc.PhotoUser == "" ? "" : acc.KeyUser + "_" + k + Path.GetExtension(acc.PhotoUser),
                    };
                }
                JsonNode? group = Parse(S(b, "JsonMyGroup"));
                GroupRec personal = AddGroup(S(b, "KeyGroup"), S(group, "KeyMembers"), "1", acc.KeyUser + "_1", S(b, "JsonMyGroup"));
                Members(personal.KeyMembers)[acc.KeyUser] = S(b, "JsonGroupMember");
            }
            // Everything the user has: own and held profiles, then each group with its members and messages.
            Enqueue(c.Install, _profiles.Where(p => KeyUserOf(p.Key) == acc.KeyUser || _holders.Contains((p.Key, acc.KeyUser)))
                .Select(p => NewOp("UserProfiles", "POST", "", p.Value.ToJsonString())).ToList(), "");
            foreach (GroupRec g in _groups.Values.Where(g => Targets(g.KeyMembers).Contains(acc.KeyUser)).OrderBy(g => g.Seq).ToList())
            {
                Enqueue(c.Install, GroupOps(g, acc.KeyUser), "");
            }
            return Reply("");
        }

        object RegisterAuthorization(Caller c, JsonNode b)
        {
            Account? admin = _accounts.GetValueOrDefault(AdminKeyUser);
            if (admin == null || !admin.Validated)
            {
                return Reply("9");
            }
            c.Account.Comments = S(b, "Comments");
            string who = string.Join(", ", new[] { (S(b, "Name1") + " " + S(b, "Name2")).Trim(), S(b, "Country"), S(b, "PhoneNumber1") }.Where(t => t != ""));
            Outbox.Send(admin.Email, "Authorisation asked", c.Account.Identifier + " <" + c.Account.Email + "> " + who + ": " + c.Account.Comments);
            return Reply("");
        }

        object AdminNewUser(Caller c, JsonNode b)
        {
            string email = S(b, "Identifier").Trim().ToLowerInvariant();
            if (c.Account.KeyUser != AdminKeyUser)
            {
                return Reply("1");
            }
            if (email == "")
            {
                return Reply("8");
            }
            _authorised.Add(email);
            Outbox.Send(email, "Account authorised", S(b, "Description"));
            // The app reads an empty text as a new user, else the text as the existing user's code.
            return Reply("", _accounts.Values.FirstOrDefault(a => a.Email == email)?.KeyUser ?? "");
        }

        object ValidEmail(Caller c, JsonNode b)
        {
            string email = S(b, "EmailUser").Trim().ToLowerInvariant();
            if (_accounts.Values.Any(a => a != c.Account && a.Email == email))
            {
                return Reply("6");
            }
            string code = RandomNumberGenerator.GetInt32(1000, 10000).ToString();
            Outbox.Send(email, "Validation code for " + c.Account.Identifier, (string.Join(",", S(b, "TextCodeValidation").Split(',').SkipLast(4)) + " Code: ").TrimStart() + code);
            return Reply("", code);
        }

        object SendUserData(Caller _, JsonNode b)
        {
            string identifier = S(b, "Identifier").Trim(), email = S(b, "Email").Trim().ToLowerInvariant();
            Account? acc = _accounts.Values.FirstOrDefault(a => identifier != "" ? string.Equals(a.Identifier, identifier, StringComparison.OrdinalIgnoreCase) : a.Email == email);
            if (acc == null || (identifier == "" && email == ""))
            {
                return Reply("9");
            }
            if (identifier != "")
            {
                string password = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();
                acc.Password = Encrypt(password);
                Outbox.Send(acc.Email, S(b, "TextCodeValidation"), password);
            }
            else
            {
                Outbox.Send(acc.Email, S(b, "TextCodeValidation"), acc.Identifier);
            }
            return Reply("");
        }

        object UserChangedData(Caller c, JsonNode b)
        {
            Account acc = c.Account;
            switch (L(b, "Operation"))
            {
                case 1:
                    string identifier = S(b, "IdentifierNew").Trim();
                    if (identifier == "" || _accounts.Values.Any(a => a != acc && string.Equals(a.Identifier, identifier, StringComparison.OrdinalIgnoreCase)))
                    {
                        return Reply(identifier == "" ? "8" : "7");
                    }
                    acc.Identifier = identifier;
                    foreach (JsonObject profile in _profiles.Where(p => KeyUserOf(p.Key) == acc.KeyUser).Select(p => p.Value))
                    {
                        profile["Identifier"] = identifier;
                    }
                    JsonObject pub = _profiles[acc.KeyUser + "_1"];
                    Relay(Contacts(acc.KeyUser), c, u => new[] { NewOp("UserProfiles", "CHANGEUSERID", "", pub.ToJsonString()) });
                    break;
                case 2:
                    string email = S(b, "EmailNew").Trim().ToLowerInvariant();
                    if (email == "" || _accounts.Values.Any(a => a != acc && a.Email == email))
                    {
                        return Reply(email == "" ? "8" : "6");
                    }
                    acc.Email = email;
                    acc.Country = S(b, "Country");
                    acc.PhoneNumber1 = S(b, "PhoneNumber1");
                    break;
                case 3:
                    acc.Country = S(b, "Country");
                    acc.PhoneNumber1 = S(b, "PhoneNumber1");
                    break;
                case 4:
                    if (!SamePassword(acc.Password, S(b, "PasswordOld")) || S(b, "PasswordNew") == "")
                    {
                        return Reply("1");
                    }
                    acc.Password = S(b, "PasswordNew");
                    break;
                case 5:
                    DeleteAccount(c);
                    break;
                default:
                    return Reply("8");
            }
            return Reply("");
        }

        void DeleteAccount(Caller c)
        {
            string ku = c.Account.KeyUser;
            Relay(Contacts(ku), c, u => new[] { NewOp("UserProfiles", "DELETEUSER", "", ku), NewOp("Messages", "DELETEUSER", "", ku) });
            foreach ((string km, Dictionary<string, string> members) in _members.Where(m => m.Value.ContainsKey(ku)).ToList())
            {
                string json = members[ku];
                members.Remove(ku);
                string idType = _groups.Values.FirstOrDefault(g => g.KeyMembers == km)?.IdTypeGroup ?? "1";
                Relay(members.Keys, c, u => new[] { NewOp("GroupMembers", "DELETEUSER", idType, json) });
            }
            foreach (string key in _profiles.Keys.Where(k => KeyUserOf(k) == ku).ToList())
            {
                _profiles.Remove(key);
            }
            _holders.RemoveWhere(h => h.KeyUser == ku || KeyUserOf(h.Profile) == ku);
            foreach (Install ins in InstallsOf(ku).ToList())
            {
                _installs.Remove(ins.Code);
            }
            _accounts.Remove(ku);
        }

        object UpdateUserData(Caller c, JsonNode b)
        {
            c.Account.SendMailNotification = B(b, "SendMailNotification");
            c.Account.SendNotification = B(b, "SendNotification");
            return Reply("");
        }

        // ---- profiles and search ----

        object GetUserProfile(Caller c, JsonNode b)
        {
            string key = S(b, "KeyUserProfile"), owner = KeyUserOf(key);
            if (!_profiles.TryGetValue(key, out JsonObject? profile) || _blocks.Contains((owner, c.Account.KeyUser)))
            {
                return new { KeyUserProfile = "" };
            }
            if (owner != c.Account.KeyUser && _holders.Add((key, c.Account.KeyUser)))
            {
                Relay(new[] { owner }, null, u => new[] { NewOp("UserProfiles", "POSTUSERPROFILEUSER", "", key + "#" + c.Account.KeyUser) });
            }
            return profile;
        }

        object ContactSearch(Caller c, JsonNode b)
        {
            string identifier = S(b, "Identifier").Trim(), text = S(b, "Description").Trim();
            List<JsonObject> found = _accounts.Values
                .Where(a => a.Validated && a != c.Account && !_blocks.Contains((a.KeyUser, c.Account.KeyUser)) && _profiles.ContainsKey(a.KeyUser + "_1"))
                .Where(a => identifier == "" || string.Equals(a.Identifier, identifier, StringComparison.OrdinalIgnoreCase))
                .Select(a => _profiles[a.KeyUser + "_1"])
                .Where(p => text == "" || S(p, "Description").Contains(text, StringComparison.OrdinalIgnoreCase))
                .ToList();
            return new { MessageError = found.Count == 0 ? "9" : "", Users = found };
        }

        object ProfileUpdate(Caller c, JsonNode b)
        {
            string key = S(b, "KeyUserProfile");
            if (KeyUserOf(key) != c.Account.KeyUser)
            {
                throw new Fail("1");
            }
            JsonObject profile = new JsonObject();
            foreach (string field in ProfileFields)
            {
                profile[field] = (b as JsonObject)?[field]?.DeepClone();
            }
            _profiles[key] = profile;
            Relay(Holders(key).Append(c.Account.KeyUser), c, u => new[] { NewOp("UserProfiles", "POST", "", profile.ToJsonString()) });
            return new { };
        }

        object ProfileDelete(Caller c, JsonNode b)
        {
            string key = S(b, "KeyUserProfile"), me = c.Account.KeyUser;
            if (KeyUserOf(key) != me)
            {
                // A contact's profile: the caller removes it from his contacts.
                if (_holders.Remove((key, me)) && _profiles.TryGetValue(key, out JsonObject? contact))
                {
                    Relay(new[] { KeyUserOf(key), me }, c, u => new[] { u == me
                        ? NewOp("UserProfiles", "DELETE", "", contact.ToJsonString())
                        : NewOp("UserProfiles", "DELETEUSERPROFILEUSER", "", key + "#" + me) });
                }
                return new { };
            }
            if (!_profiles.Remove(key, out JsonObject? profile))
            {
                throw new Fail("1");
            }
            Relay(Holders(key).Append(c.Account.KeyUser), c, u => new[] { NewOp("UserProfiles", "DELETE", "", profile.ToJsonString()) });
            _holders.RemoveWhere(h => h.Profile == key);
            return new { };
        }

        object ProfileDeleteFromUser(Caller c, JsonNode b)
        {
            string key = S((b as JsonObject)?["UserProfileObj"], "KeyUserProfile"), from = S(b, "KeyUser");
            if (KeyUserOf(key) != c.Account.KeyUser || !_profiles.TryGetValue(key, out JsonObject? profile))
            {
                throw new Fail("1");
            }
            _holders.Remove((key, from));
            Relay(new[] { from, c.Account.KeyUser }, c, u => new[] { u == from
                ? NewOp("UserProfiles", "DELETECONTACT", "", profile.ToJsonString())
                : NewOp("UserProfiles", "DELETEUSERPROFILEUSER", "", key + "#" + from) });
            return new { };
        }

        object GroupSearch(Caller c, JsonNode b)
        {
            string keyGroup = S(b, "Identifier");
            string[] themes = S(b, "Description").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            List<object> found = _groups.Values
                .Where(g => g.IdTypeGroup == "1" && g.IsPublic && (keyGroup == "" || g.KeyGroup == keyGroup)
                    && (themes.Length == 0 || themes.Any(t => g.Themes.Contains(t, StringComparison.OrdinalIgnoreCase))))
                .OrderBy(g => g.Seq)
                .Select(g => (object)new { JsonSubscription = g.Json, ProfileAdmin = _profiles.GetValueOrDefault(g.Admin) })
                .ToList();
            return found.Count > 0 ? found : new List<object> { new { JsonSubscription = "", ProfileAdmin = (object?)null } };
        }

        object BlockUnlock(Caller c, JsonNode b)
        {
            string me = c.Account.KeyUser, target = S(b, "KeyUser");
            bool blocked = B(b, "Blocked");
            if (blocked)
            {
                _blocks.Add((me, target));
            }
            else
            {
                _blocks.Remove((me, target));
            }
            Relay(new[] { me, target }, c, u => new[] { NewOp("UserProfiles", blocked ? "BLOCK" : "UNLOCK", "", "", me + "," + target) });
            return new { };
        }

        /// <summary>
        /// Keeps the last value a user gave a permission "instruction;scope;key;0|1", read at
        /// delivery by Takes.
        /// </summary>
        object SendPermis(Caller c, JsonNode b)
        {
            string text = S(b, "KeyUser");
            int at = text.LastIndexOf(';');
            _permissions[(c.Account.KeyUser, at < 0 ? text : text[..at].ToLowerInvariant())] = at < 0 ? "" : text[(at + 1)..];
            return new { };
        }

        // ---- sync ----

        object Operations(Caller c, JsonNode b)
        {
            Install ins = c.Install;
            Ack(ins, L(b, "NextOperation"));
            DropReceipts(ins, (b as JsonObject)?["OperationsProcessedToDelete"], 2);
            DropReceipts(ins, (b as JsonObject)?["OperationsReadToDelete"], 3);
            List<Op> page = new List<Op>();
            foreach (Op op in ins.Queue)
            {
                if (page.Count >= PageSize && op.KeyOp != page[^1].KeyOp)
                {
                    break;
                }
                page.Add(op);
            }
            return new { MessageError = "", Operations = page, OperationsProcessedAndRead = ins.Receipts.ToList() };
        }

        /// <summary>
        /// The installation has applied everything up to next: those operations leave its queue,
        /// and each entry they carried tells its author the object was received.
        /// </summary>
        void Ack(Install ins, long next)
        {
            foreach (Op op in ins.Queue.Where(o => long.Parse(o.KeyOp) <= next))
            {
                foreach (string entry in op.Entries)
                {
                    SendReceipt(entry, 2);
                }
            }
            ins.Queue.RemoveAll(o => long.Parse(o.KeyOp) <= next);
        }

        void SendReceipt(string key, int state)
        {
            if (!_entries.TryGetValue(key, out Entry? e) || (state == 2 ? e.Delivered : e.Read))
            {
                return;
            }
            e.Delivered = true;
            e.Read |= state == 3;
            foreach (Install ins in InstallsOf(e.Author).Where(i => i.Validated))
            {
                ins.Receipts.Add(new Receipt(key, e.ObjectName, e.KeyObject, state));
                _pushes.Add((Channel(ins), (state == 2 ? "P," : "R,") + key + "," + e.ObjectName + "," + e.KeyObject));
            }
        }

        static void DropReceipts(Install ins, JsonNode? list, int state)
        {
            HashSet<string> keys = Arr(list).Select(n => n is JsonValue v && v.TryGetValue(out string? s) ? s : S(n, "KeyEntryServer")).ToHashSet();
            ins.Receipts.RemoveAll(r => r.State == state && keys.Contains(r.KeyEntryServer));
        }

        object ObjectRead(Caller c, JsonNode b)
        {
            foreach (JsonNode? key in Arr((b as JsonObject)?["ListOperationsRead"]))
            {
                string k = key is JsonValue v && v.TryGetValue(out string? s) ? s : "";
                if (_entries.TryGetValue(k, out Entry? e) && e.Recipient == c.Account.KeyUser)
                {
                    SendReceipt(k, 3);
                }
            }
            return Reply("");
        }

        // ---- groups, members and messages ----

        object NewGroup(Caller c, JsonNode b)
        {
            string kg = S(b, "KeyGroup"), km = S(b, "KeyMembers"), idType = S(b, "IdTypeGroup");
            if (kg == "" || km == "" || idType == "")
            {
                return new { MessageError = "8" };
            }
            if (!_groups.ContainsKey(kg))
            {
                GroupRec g = AddGroup(kg, km, idType, S(b, "KeyUserProfileAdmin"), S(b, "JsonGroup"));
                g.Themes = S(b, "ThemeSearch");
                g.IsPublic = B(b, "IsPublic");
                List<(string KeyUser, string Json)> members = new List<(string, string)>();
                foreach (JsonNode? m in Arr((b as JsonObject)?["Members"]))
                {
                    string json = S(m, "JsonGroupMember"), ku = S(Parse(json), "KeyUser");
                    Members(km)[ku] = json.Replace(Placeholder, "");
                    members.Add((ku, json));
                }
                foreach (JsonNode? a in Arr((b as JsonObject)?["Annexeds"]))
                {
                    g.Annexes[S(a, "KeyGroupAnnexed")] = S(a, "JsonGroup");
                }
                // A folder or an event of a member list (its own, or the parent's it was made from)
                // goes to the members who take that kind from that list.
                string kind = idType == "4" ? "sendfolders" : idType == "2" ? "sendmeetings" : "", parent = S(b, "KeyMembersParent");
                Relay(Receiving(Targets(km), kind, parent != "" ? parent : km, c), c, u => new[] { NewOp("Groups", "POST", idType, g.Json, g.Admin) }
                    .Concat(members.Where(m => Sees(g, u, m.KeyUser)).Select(m => Stamped("GroupMembers", "POST", idType, m.Json, c.Account.KeyUser, u, u == m.KeyUser, km + ";" + m.KeyUser)))
                    .Concat(g.Annexes.Values.Select(j => NewOp("Groups", "POSTANNEXE", idType, j))));
            }
            return new { MessageError = "", KeyGroup = kg, KeyMembers = km };
        }

        object UpdateObject(Caller c, JsonNode b)
        {
            string type = S(b, "TypeOperation"), json = S(b, "JsonChat");
            GroupRec? g = _groups.GetValueOrDefault(S(b, "KeyGroup"));
            string idType = type == "PUTANNEXE" ? "3_1" : g?.IdTypeGroup ?? S(Parse(json), "IdTypeGroup");
            if (g != null && type == "PUTANNEXE")
            {
                g.Annexes[S(b, "KeyObject")] = json;
            }
            else if (g != null)
            {
                g.Json = json;
                string[] search = S(b, "InfoExtra").Split(';');
                if (g.IdTypeGroup == "1" && search.Length == 2 && bool.TryParse(search[0], out bool isPublic))
                {
                    g.IsPublic = isPublic;
                    g.Themes = search[1];
                }
            }
            Relay(Targets(S(b, "KeyMembers") is string km && km != "" ? km : g?.KeyMembers), c, u => new[] { NewOp("Groups", type, idType, json, g?.Admin ?? "") });
            return Reply("");
        }

        object DeleteObject(Caller c, JsonNode b)
        {
            string kg = S(b, "KeyGroup"), km = S(b, "KeyMembers"), idType = S(b, "IdTypeGroup"), json = S(b, "JsonGroup");
            string type = S(b, "TypeOperation") == "" ? "DELETE" : S(b, "TypeOperation");
            Dictionary<string, string> members = Members(km);
            if (type == "DELETE" && members.TryGetValue(c.Account.KeyUser, out string? mine) && !B(Parse(mine), "IsAdmin"))
            {
                // A member who is not the administrator leaves the group rather than deleting it.
                members.Remove(c.Account.KeyUser);
                Relay(Targets(km).Append(c.Account.KeyUser), c, u => new[] { NewOp("GroupMembers", "DELETE", idType, mine) });
                return Reply("");
            }
            Relay(Targets(km), c, u => new[] { NewOp("Groups", type, idType, json) });
            _groups.Remove(kg);
            _messages.Remove(kg);
            if (km == kg)
            {
                _members.Remove(km);
            }
            return Reply("");
        }

        object DeleteAnnexe(Caller c, JsonNode b)
        {
            string key = S(Arr((b as JsonObject)?["Annexeds"]).FirstOrDefault(), "KeyGroupAnnexed");
            _groups.GetValueOrDefault(S(b, "KeyGroup"))?.Annexes.Remove(key);
            Relay(Targets(S(b, "KeyMembers")), c, u => new[] { NewOp("Groups", "DELETEANNEXE", S(b, "IdTypeGroup"), S(b, "JsonGroup")) });
            return Reply("");
        }

        object ChatOperation(Caller c, JsonNode b)
        {
            string type = S(b, "TypeOperation"), kg = S(b, "KeyGroup"), key = S(b, "KeyObject"), json = S(b, "JsonChat");
            string idType = _groups.GetValueOrDefault(kg)?.IdTypeGroup ?? S(Parse(json), "IdTypeGroup");
            List<(string Key, string Json)> messages = Messages(kg);
            messages.RemoveAll(m => m.Key == key);
            if (type != "DELETE")
            {
                messages.Add((key, json.Replace(Placeholder, "")));
            }
            // A new message of a list's own conversation goes to the members who take its messages.
            string km = S(b, "KeyMembers");
            Relay(Receiving(Targets(km), type == "POST" && kg == km ? "sendmessages" : "", km, c), c, u => new[] { type == "DELETE"
                ? NewOp("Messages", "DELETE", idType, json, key)
                : Stamped("Messages", type, idType, json, c.Account.KeyUser, u, u != c.Account.KeyUser, key) });
            return Reply("");
        }

        object GroupAcceptance(Caller c, JsonNode b)
        {
            string km = S(b, "KeyMembers"), idType = S(b, "IdTypeGroup");
            Dictionary<string, string> members = Members(km);
            List<(string KeyUser, Op Op)> ops = new List<(string, Op)>();
            List<string> removed = new List<string>(), invited = new List<string>();
            foreach (JsonNode? item in Arr((b as JsonObject)?["Members"]))
            {
                string ku = S(item, "KeyUser"), json = S(item, "JsonOperation").Replace(Placeholder, "");
                long operation = L(item, "Operation");
                // 1 accepts, 2 invites (a new member or an invitation sent again), 3 declines or removes.
                if (operation == 3)
                {
                    if (members.Remove(ku))
                    {
                        removed.Add(ku);
                    }
                }
                else
                {
                    if (operation == 2 && !members.ContainsKey(ku))
                    {
                        invited.Add(ku);
                    }
                    members[ku] = json;
                }
                ops.Add((ku, NewOp("GroupMembers", operation == 3 ? "DELETE" : "POST", idType, json)));
            }
            GroupRec? g = _groups.GetValueOrDefault(S(b, "KeyGroup"));
            Relay(Targets(km).Concat(removed), c, u => invited.Contains(u) && g != null ? GroupOps(g, u) : ops.Where(o => Sees(g, u, o.KeyUser)).Select(o => o.Op));
            if (B(b, "SyncAll") && g != null && members.ContainsKey(c.Account.KeyUser))
            {
                foreach (Install ins in InstallsOf(c.Account.KeyUser).Where(i => i.Validated).ToList())
                {
                    Enqueue(ins, GroupOps(g, c.Account.KeyUser), "");
                }
            }
            return Reply("");
        }

        object ChangeAdmin(Caller c, JsonNode b)
        {
            string km = S(b, "KeyMembers"), idType = S(b, "IdTypeGroup"), newAdmin = S(b, "JsonNewAdmin"), oldAdmin = S(b, "JsonOldAdmin");
            string newKey = S(b, "KeyUserNewAdmin"), oldKey = S(b, "KeyUserOldAdmin");
            Members(km)[newKey] = newAdmin;
            Members(km)[oldKey] = oldAdmin;
            GroupRec? g = _groups.GetValueOrDefault(S(b, "KeyGroup"));
            if (g != null)
            {
                g.Admin = S(Parse(newAdmin), "KeyUserProfile");
            }
            // On a private list the new administrator now gets the rows only administrators saw.
            Relay(Targets(km), c, u => new[] { NewOp("GroupMembers", "CHANGEADMIN", idType, newAdmin) }
                .Concat(Members(km).Where(m => m.Key == oldKey ? Sees(g, u, oldKey) : u == newKey && m.Key != newKey && Private(g))
                    .Select(m => NewOp("GroupMembers", "POST", idType, m.Value))));
            return Reply("");
        }

        object ChangeProfile(Caller c, JsonNode b)
        {
            string km = S(b, "KeyMembers"), json = S(b, "JsonMember"), ku = S(b, "KeyUser");
            Members(km)[ku] = json;
            GroupRec? g = _groups.GetValueOrDefault(S(b, "KeyGroup"));
            Relay(Targets(km).Where(u => Sees(g, u, ku)), c, u => new[] { NewOp("GroupMembers", "CHANGEPROFILE", S(b, "IdTypeGroup"), json) });
            return Reply("");
        }

        object UpdateGroupMembers(Caller c, JsonNode b)
        {
            string km = S(b, "KeyMembers");
            GroupRec? group = _groups.GetValueOrDefault(S(b, "KeyGroup"));
            bool wasPrivate = Private(group);
            if (group is GroupRec g && Parse(g.Json) is JsonObject json)
            {
                foreach (string flag in new[] { "MembershipListIsPrivate", "OnlyAdminCanWrite", "NeedAcceptance", "IsPublic" })
                {
                    json[flag] = B(b, flag);
                }
                g.Json = json.ToJsonString();
                g.IsPublic = B(b, "IsPublic");
            }
            string member = new JsonObject { ["KeyMembers"] = km }.ToJsonString();
            // A list made public again brings everyone the rows they didn't see.
            Relay(Targets(km), c, u => new[] { NewOp("GroupMembers", "GROUPMEMBERSCHANGED", S(b, "IdTypeGroup"), member) }
                .Concat(!wasPrivate || Private(group) ? Enumerable.Empty<Op>() : Members(km).Values.Select(j => NewOp("GroupMembers", "POST", S(b, "IdTypeGroup"), j))));
            return Reply("");
        }

        GroupRec AddGroup(string kg, string km, string idType, string admin, string json)
        {
            GroupRec g = new GroupRec { KeyGroup = kg, KeyMembers = km, IdTypeGroup = idType, Admin = admin, Json = json, Seq = ++_lastSeq };
            _groups[kg] = g;
            return g;
        }

        /// <summary>
        /// A whole object for an installation of viewer that doesn't have it: the object, the
        /// members viewer sees (a folder has its source's), its annexes and its messages.
        /// </summary>
        List<Op> GroupOps(GroupRec g, string viewer)
        {
            return new[] { NewOp("Groups", "POST", g.IdTypeGroup, g.Json, g.Admin) }
                .Concat(g.IdTypeGroup == "4" ? Enumerable.Empty<Op>() : Members(g.KeyMembers).Where(m => Sees(g, viewer, m.Key)).Select(m => NewOp("GroupMembers", "POST", g.IdTypeGroup, m.Value)))
                .Concat(g.Annexes.Values.Select(j => NewOp("Groups", "POSTANNEXE", g.IdTypeGroup, j)))
                .Concat(Messages(g.KeyGroup).Select(m => NewOp("Messages", "POST", g.IdTypeGroup, m.Json)))
                .ToList();
        }

        /// <summary>
        /// Whether viewer gets the member row of keyUser: always, unless the object keeps its
        /// member list private; then the administrators' rows go to everyone, the others' only
        /// to the administrators and the member themself.
        /// </summary>
        bool Sees(GroupRec? g, string viewer, string keyUser)
        {
            return !Private(g) || viewer == keyUser || new[] { viewer, keyUser }.Any(k => B(Parse(Members(g!.KeyMembers).GetValueOrDefault(k) ?? ""), "IsAdmin"));
        }

        static bool Private(GroupRec? g)
        {
            return g != null && B(Parse(g.Json), "MembershipListIsPrivate");
        }

        Dictionary<string, string> Members(string km)
        {
            if (!_members.TryGetValue(km, out Dictionary<string, string>? members))
            {
                _members[km] = members = new Dictionary<string, string>();
            }
            return members;
        }

        List<(string Key, string Json)> Messages(string kg)
        {
            if (!_messages.TryGetValue(kg, out List<(string, string)>? messages))
            {
                _messages[kg] = messages = new List<(string, string)>();
            }
            return messages;
        }

        /// <summary>
        /// Users a change to keyMembers goes to: the members of that list, or, when it is a
        /// profile key (a folder shared with a profile), the profile's owner and the holders who
        /// take its folders (SendFolders).
        /// </summary>
        List<string> Targets(string? km)
        {
            List<string> users = km != null && _members.TryGetValue(km, out Dictionary<string, string>? members) ? members.Keys.ToList() : new List<string>();
            if (km != null && _profiles.ContainsKey(km))
            {
                users.Add(KeyUserOf(km));
                users.AddRange(Holders(km).Where(u => Takes(u, "sendfolders;profile;" + km)));
            }
            return users;
        }

        /// <summary>
        /// Those of users who take new objects of that kind ("sendmessages", "sendfolders" or
        /// "sendmeetings", none when empty) from the member list keyMembers: all but those whose
        /// last SendPermis for it was "kind;;keyMembers;0". The author always gets their own.
        /// </summary>
        IEnumerable<string> Receiving(IEnumerable<string> users, string kind, string keyMembers, Caller author)
        {
            return users.Where(u => kind == "" || u == author.Account.KeyUser || Takes(u, kind + ";;" + keyMembers));
        }

        /// <summary>
        /// Whether user takes what the permission "instruction;scope;key" covers: unless the last
        /// value SendPermis kept for it (lower-cased, as SendPermis keeps it) is "0".
        /// </summary>
        bool Takes(string user, string permission)
        {
            return _permissions.GetValueOrDefault((user, permission.ToLowerInvariant())) != "0";
        }

        IEnumerable<string> Holders(string profile)
        {
            return _holders.Where(h => h.Profile == profile).Select(h => h.KeyUser);
        }

        /// <summary>
        /// Users who hold one of ku's profiles or share a member list with ku.
        /// </summary>
        IEnumerable<string> Contacts(string ku)
        {
            return _holders.Where(h => KeyUserOf(h.Profile) == ku).Select(h => h.KeyUser)
                .Concat(_members.Values.Where(m => m.ContainsKey(ku)).SelectMany(m => m.Keys))
                .Append(ku).Distinct();
        }

        // ---- queues ----

        static Op NewOp(string objectName, string type, string idType, string json, string admin = "")
        {
            return new Op("", objectName, type, idType, json, admin, "");
        }

        /// <summary>
        /// An operation whose JSON may hold the entry placeholder: for the recipient it concerns,
        /// a fresh entry key that later brings its author the received and read receipts.
        /// </summary>
        Op Stamped(string objectName, string type, string idType, string json, string author, string recipient, bool concerns, string keyObject)
        {
            if (!json.Contains(Placeholder) || !concerns)
            {
                return NewOp(objectName, type, idType, json.Replace(Placeholder, ""));
            }
            string key = "e" + ++_lastEntry;
            _entries[key] = new Entry { Author = author, Recipient = recipient, ObjectName = objectName, KeyObject = keyObject };
            return NewOp(objectName, type, idType, json.Replace(Placeholder, key)) with { Entries = new List<string> { key } };
        }

        /// <summary>
        /// Queues what build makes for each user on every validated installation of theirs except
        /// the one the change came from.
        /// </summary>
        void Relay(IEnumerable<string> users, Caller? author, Func<string, IEnumerable<Op>> build)
        {
            foreach (string user in users.Distinct().ToList())
            {
                List<Op>? ops = null;
                foreach (Install ins in InstallsOf(user).Where(i => i.Validated && i != author?.Install).ToList())
                {
                    Enqueue(ins, ops ??= build(user).ToList(), author?.Install.Code ?? "");
                }
            }
        }

        /// <summary>
        /// Appends ops under one new KeyOp and tells the installation: the operation itself when
        /// there is one, else "SYNC".
        /// </summary>
        void Enqueue(Install ins, List<Op> ops, string author)
        {
            if (ops.Count == 0)
            {
                return;
            }
            string keyOp = (++ins.LastKeyOp).ToString();
            List<Op> queued = ops.Select(o => o with { KeyOp = keyOp, Author = author }).ToList();
            ins.Queue.AddRange(queued);
            _pushes.Add((Channel(ins), queued.Count == 1 ? "O," + JsonSerializer.Serialize(queued[0], JsonOptions) : "SYNC"));
        }

        IEnumerable<Install> InstallsOf(string keyUser)
        {
            return _installs.Values.Where(i => i.KeyUser == keyUser);
        }

        static string Channel(Install ins)
        {
            return ins.KeyUser + "_" + ins.Code;
        }

        static string KeyUserOf(string keyProfile)
        {
            int i = keyProfile.IndexOf('_');
            return i > 0 ? keyProfile[..i] : keyProfile;
        }

        // ---- image library ----

        /// <summary>
        /// The library's catalogue, read from its folder: each image file of each subfolder, in the
        /// shape of ZaltaZo.Common.ImagePelican, with the subfolder as its theme and as its source
        /// the address at which this server (origin) serves the file.
        /// </summary>
        object Library(string origin)
        {
            return Directory.GetDirectories(_library).Order().SelectMany(folder => Directory.GetFiles(folder).Order()
                .Where(file => ContentTypes.TryGetContentType(file, out string? type) && type.StartsWith("image/"))
                .Select(file => new
                {
                    FileName = Path.GetFileName(file),
                    Theme = Path.GetFileName(folder),
                    Source = origin + LibraryPath + "/" + Uri.EscapeDataString(Path.GetFileName(folder)) + "/" + Uri.EscapeDataString(Path.GetFileName(file))
                })).ToList();
        }

        // ---- tokens and passwords ----

        string IssueToken(Install ins)
        {
            return Tokens.WriteToken(new JwtSecurityToken(claims: new[] { new Claim("sub", ins.KeyUser), new Claim("ins", ins.Code) },
                expires: DateTime.UtcNow.Add(TokenLifetime), signingCredentials: new SigningCredentials(_jwtKey, SecurityAlgorithms.HmacSha256)));
        }

        Caller? Authenticate(string header)
        {
            var checks = new TokenValidationParameters { ValidateIssuer = false, ValidateAudience = false, IssuerSigningKey = _jwtKey, ClockSkew = TimeSpan.Zero };
            try
            {
                ClaimsPrincipal claims = Tokens.ValidateToken(header.StartsWith("Bearer ") ? header[7..].Trim() : "", checks, out _);
                return _installs.TryGetValue(claims.FindFirst("ins")?.Value ?? "", out Install? ins) && ins.KeyUser == claims.FindFirst("sub")?.Value ? new Caller(_accounts[ins.KeyUser], ins) : null;
            }
            catch (Exception ex) when (ex is SecurityTokenException || ex is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// The app encrypts with random padding, so two encryptions of one password differ: equal
        /// text, or equal decrypted text.
        /// </summary>
        static bool SamePassword(string stored, string sent)
        {
            return sent != "" && (sent == stored || (Decrypt(sent) is string plain && plain == Decrypt(stored)));
        }

        static Aes Cipher()
        {
#pragma warning disable SYSLIB0041
            using PasswordDeriveBytes derive = new PasswordDeriveBytes(CryptKey, Encoding.UTF8.GetBytes("Salt"));
#pragma warning restore SYSLIB0041
            Aes aes = Aes.Create();
            aes.Key = derive.GetBytes(16);
            aes.IV = derive.GetBytes(16);
            return aes;
        }

        static string? Decrypt(string text)
        {
            try
            {
                using Aes aes = Cipher();
                byte[] data = aes.DecryptCbc(Convert.FromBase64String(text), aes.IV, PaddingMode.ISO10126);
                return data.Length > 0 && data[0] == 65 ? Encoding.UTF8.GetString(data, 1, data.Length - 1) : null;
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return null;
            }
        }

        static string Encrypt(string plain)
        {
            using Aes aes = Cipher();
            return Convert.ToBase64String(aes.EncryptCbc(new byte[] { 65 }.Concat(Encoding.UTF8.GetBytes(plain)).ToArray(), aes.IV, PaddingMode.ISO10126));
        }

        // ---- JSON ----

        static object Reply(string code, string text = "")
        {
            return new { CodeReply = code, Text = text };
        }

        static JsonNode? Parse(string json)
        {
            try
            {
                return string.IsNullOrEmpty(json) ? null : JsonNode.Parse(json, NodeOptions);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static string S(JsonNode? node, string name)
        {
            JsonNode? value = (node as JsonObject)?[name];
            return value is JsonValue v && v.TryGetValue(out string? s) ? s : value?.ToJsonString() ?? "";
        }

        static bool B(JsonNode? node, string name)
        {
            return (node as JsonObject)?[name] is JsonValue v && v.TryGetValue(out bool value) && value;
        }

        static long L(JsonNode? node, string name)
        {
            return (node as JsonObject)?[name] is JsonValue v && v.TryGetValue(out long value) ? value : 0;
        }

        static IEnumerable<JsonNode?> Arr(JsonNode? node)
        {
            return node as JsonArray ?? new JsonArray();
        }
    }
}

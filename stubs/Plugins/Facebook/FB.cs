// Stand-in for the Facebook Unity SDK's FB (SDK not available here): initializes and signs in the
// stand-in user of facebook-user.json (beside Plugins.dll) on a later frame, as the SDK does, and
// answers requests and Graph calls from that file at once.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Facebook;

public static class FB
{
    private const string UserFileName = "facebook-user.json";

    private static JsonObject _user;
    private static long _lastRequestId = 900000000000000;
    private static int _postCount;

    public static bool IsLoggedIn { get; private set; }

    public static string AccessToken { get; private set; } = string.Empty;

    /// <summary>
    /// The stand-in user with its friends, read from the file on first use.
    /// </summary>
    private static JsonObject User
    {
        get
        {
            if (_user == null)
            {
                string folder = Path.GetDirectoryName(typeof(FB).Assembly.Location);
                JsonDocumentOptions options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip };
                _user = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, UserFileName)), null, options).AsObject();
            }
            return _user;
        }
    }

    private static string UserId
    {
        get { return (string)User["id"]; }
    }

    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
    {
        LaterAnswer.Give("FB", 0f, () => onInitComplete());
    }

    /// <summary>
    /// Every login succeeds, whatever the scope: the token is made from the user id.
    /// </summary>
    public static void Login(string scope, FacebookDelegate callback)
    {
        LaterAnswer.Give("FB", 0f, delegate
        {
            IsLoggedIn = true;
            AccessToken = "token-" + UserId;
            JsonObject response = new JsonObject
            {
                ["is_logged_in"] = true,
                ["user_id"] = UserId,
                ["access_token"] = AccessToken
            };
            callback(new FBResult(response.ToJsonString()));
        });
    }

    public static void Logout()
    {
        IsLoggedIn = false;
        AccessToken = string.Empty;
    }

    /// <summary>
    /// Sends the request to the given friends. Without toIds the friend selector would be shown,
    /// which cannot be done here, so the answer is empty.
    /// </summary>
    public static void AppRequest(string message, string[] toIds, string filters, string[] excludeIds,
        int? maxRecipients, string data, string title, FacebookDelegate callback)
    {
        if (toIds == null)
        {
            callback(new FBResult(string.Empty));
            return;
        }

        _lastRequestId++;
        JsonObject response = new JsonObject
        {
            ["request"] = _lastRequestId.ToString(CultureInfo.InvariantCulture),
            ["to"] = new JsonArray(toIds.Select(id => (JsonNode)id).ToArray())
        };
        callback(new FBResult(response.ToJsonString()));
    }

    /// <summary>
    /// Answers the Graph queries the game makes (/me, /me/friends, /{id}, /me/likes/{page},
    /// POST /me/feed) in the Graph API's JSON shapes. The fields asked for are not filtered.
    /// </summary>
    public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
    {
        if (!IsLoggedIn)
        {
            callback(new FBResult(string.Empty, "not logged in"));
            return;
        }

        string path = query.Split('?')[0].Trim('/');
        string[] parts = path.Split('/');
        JsonObject response;
        if (path == "me/feed" && method == HttpMethod.POST)
        {
            _postCount++;
            response = new JsonObject { ["id"] = UserId + "_" + _postCount.ToString(CultureInfo.InvariantCulture) };
        }
        else if (path == "me/friends")
        {
            JsonArray friends = new JsonArray();
            foreach (JsonNode friend in User["friends"].AsArray())
            {
                friends.Add(DescribePerson(friend.AsObject()));
            }
            response = new JsonObject { ["data"] = friends };
        }
        else if (parts.Length == 3 && parts[0] == "me" && parts[1] == "likes")
        {
            response = new JsonObject { ["data"] = new JsonArray() };
        }
        else if (parts.Length == 1)
        {
            JsonObject person = FindPerson(parts[0] == "me" ? UserId : parts[0]);
            if (person == null)
            {
                callback(new FBResult(string.Empty, "unknown user"));
                return;
            }
            response = DescribePerson(person);
        }
        else
        {
            callback(new FBResult(string.Empty, "unsupported query: " + query));
            return;
        }
        callback(new FBResult(response.ToJsonString()));
    }

    private static JsonObject FindPerson(string id)
    {
        if (id == UserId)
        {
            return User;
        }
        return User["friends"].AsArray().Select(friend => friend.AsObject())
            .FirstOrDefault(friend => (string)friend["id"] == id);
    }

    /// <summary>
    /// A person as the Graph API gives it, with "installed" only for a friend who has the game. The
    /// picture's address is on the game's own server host, whose stand-in has no pictures and
    /// answers Not Found: the game keeps its default picture.
    /// </summary>
    private static JsonObject DescribePerson(JsonObject person)
    {
        string id = (string)person["id"];
        JsonObject result = new JsonObject
        {
            ["id"] = id,
            ["first_name"] = (string)person["first_name"],
            ["last_name"] = (string)person["last_name"],
            ["gender"] = (string)person["gender"],
            ["picture"] = new JsonObject
            {
                ["data"] = new JsonObject { ["url"] = "http://api-dev.skigame.example/pictures/" + id + ".jpg" }
            }
        };
        if (person["installed"] != null && (bool)person["installed"])
        {
            result["installed"] = true;
        }
        return result;
    }
}

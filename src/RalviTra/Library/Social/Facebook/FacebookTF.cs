using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Facebook;
using RalviTra.Library.Extensions;
using RalviTra.Library.IO;
using UnityEngine;

namespace RalviTra.Library.Social.Facebook
{
    /// <summary>
    /// The game's Facebook access: sign-in, the signed-in user and friends, other users' profiles,
    /// the page-like check, wall posts and game requests. Init picks the subclass for the platform;
    /// a subclass obtains the access token (GetAccessToken) and assigns AccessToken when the
    /// sign-in ends, which raises FacebookLoginResponseEvent. Profiles are read through the SDK's
    /// Graph call (FB.API).
    /// </summary>
    public abstract class FacebookTF
    {
        public delegate void FacebookLoginResponseEventHandler(FacebookTF facebook, FacebookLoginResponseEventArgs eventArgs);

        public delegate void CurrentUserDataLoadedCallback(bool success, FacebookUser user, params object[] values);

        public delegate void FriendsDataLoadedCallback(bool success, List<FacebookUser> friends, params object[] values);

        public delegate void UsersDataLoadedCallback(bool success, Dictionary<long, FacebookUser> usersData, List<long> userIdsThatFailedToLoad, params object[] values);

        public delegate void PageLikeCallback(bool success, bool userLikesPage, params object[] values);

        public delegate void WallPostMadeCallback(bool success, string postId, params object[] values);

        /// <summary>
        /// The fields of a post on the user's wall.
        /// </summary>
        public class WallPostArguments
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string Link { get; set; }
            public string Picture { get; set; }
        }

        /// <summary>
        /// The game's Facebook application id (placeholder: the real id is not part of the source).
        /// </summary>
        private const long FacebookAppId = 0L;

        private const string UserFields = "id,first_name,last_name,gender,picture";

        private bool _isInitialized;
        private string _accessToken;
        private Permissions _requestedPermissions;

        /// <summary>
        /// Every user whose profile is known: the current user, the friends and the users loaded
        /// with LoadUsersData.
        /// </summary>
        private readonly Dictionary<long, FacebookUser> _users = new Dictionary<long, FacebookUser>();

        // Callbacks waiting for the load in progress; null while no load is running (see Load).
        private List<Action<bool>> _currentUserDataWaiting;
        private List<Action<bool>> _friendsDataWaiting;

        protected FacebookTF()
        {
            FriendsData = new List<FacebookUser>();
            FriendIds = new List<long>();
            FriendsDataWithApp = new List<FacebookUser>();
            FriendIdsWithApp = new List<long>();
        }

        public static FacebookTF Instance { get; private set; }

        public event FacebookLoginResponseEventHandler FacebookLoginResponseEvent;

        public long AppId
        {
            get { return FacebookAppId; }
        }

        /// <summary>
        /// The permissions granted by the logins that succeeded.
        /// </summary>
        public Permissions Permissions { get; private set; }

        public bool LoggedIn
        {
            get { return !string.IsNullOrEmpty(_accessToken); }
        }

        public FacebookUser CurrentUserData { get; private set; }

        public bool CurrentUserDataLoaded { get; private set; }

        /// <summary>
        /// The signed-in user's id, 0 while the user's data is not loaded.
        /// </summary>
        public long CurrentUserId
        {
            get { return CurrentUserData != null ? CurrentUserData.UserId : 0L; }
        }

        public List<FacebookUser> FriendsData { get; private set; }

        public List<long> FriendIds { get; private set; }

        public List<FacebookUser> FriendsDataWithApp { get; private set; }

        public List<long> FriendIdsWithApp { get; private set; }

        public bool FriendsDataLoaded { get; private set; }

        /// <summary>
        /// Set by a subclass when a sign-in ends: a token on success, empty for a failed sign-in,
        /// null when the sign-in threw. Raises FacebookLoginResponseEvent; after a success the
        /// user's and friends' data are loaded if they are not yet.
        /// </summary>
        protected string AccessToken
        {
            get { return _accessToken; }
            set
            {
                _accessToken = value;
                var success = !string.IsNullOrEmpty(value);
                if (success)
                {
                    Permissions |= _requestedPermissions;
                }
                else
                {
                    Debug.LogWarning(value == null ? "Facebook login threw an error." : "Facebook login failed.");
                }

                var handler = FacebookLoginResponseEvent;
                if (handler != null)
                {
                    handler(this, new FacebookLoginResponseEventArgs(success));
                }

                if (success && !CurrentUserDataLoaded)
                {
                    LoadCurrentUserData(null);
                }

                if (success && !FriendsDataLoaded)
                {
                    LoadFriendsData(null);
                }
            }
        }

        /// <summary>
        /// Creates Instance for the running platform and initializes it; later calls do nothing.
        /// </summary>
        public static void Init()
        {
            if (Instance != null)
            {
                return;
            }

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                case RuntimePlatform.IPhonePlayer:
                    Instance = new FacebookNative();
                    break;
                case RuntimePlatform.WindowsEditor:
                    Instance = new FacebookWindowsEditor();
                    break;
                case RuntimePlatform.OSXEditor:
                    Instance = new FacebookOSXEditor();
                    break;
                case RuntimePlatform.WindowsPlayer:
                    Instance = new FacebookWindowsStandalone();
                    break;
                default:
                    Debug.LogError("Facebook is not supported on " + Application.platform + ".");
                    return;
            }

            Instance.InstanceInit();
        }

        /// <summary>
        /// The common part of initialization; false when this instance is already initialized.
        /// </summary>
        public virtual bool InstanceInit()
        {
            if (_isInitialized)
            {
                return false;
            }

            _isInitialized = true;
            return true;
        }

        /// <summary>
        /// Signs in; the game asks only for publish permission, which the platform asks for after
        /// a sign-in without read permissions. The answer comes as FacebookLoginResponseEvent.
        /// </summary>
        public void Login(Permissions permissions)
        {
            _requestedPermissions = permissions;
            GetAccessToken(string.Empty, permissions.IsSet(Permissions.PublishStream));
        }

        /// <summary>
        /// Signs out and forgets the token, the permissions and every loaded profile.
        /// </summary>
        public void Logout()
        {
            DoLogout();
            _accessToken = null;
            Permissions = Permissions.None;
            CurrentUserData = null;
            CurrentUserDataLoaded = false;
            FriendsData = new List<FacebookUser>();
            FriendIds = new List<long>();
            FriendsDataWithApp = new List<FacebookUser>();
            FriendIdsWithApp = new List<long>();
            FriendsDataLoaded = false;
            _users.Clear();
        }

        /// <summary>
        /// The profile of the current user, a friend or a user loaded before; null for anyone else.
        /// </summary>
        public FacebookUser GetUser(long userId)
        {
            FacebookUser user;
            return _users.TryGetValue(userId, out user) ? user : null;
        }

        public void LoadCurrentUserData(CurrentUserDataLoadedCallback callback, params object[] values)
        {
            Load(ref _currentUserDataWaiting, "/me?fields=" + UserFields, CurrentUserDataReceived, success =>
            {
                if (callback != null)
                {
                    callback(success, success ? CurrentUserData : null, values);
                }
            });
        }

        public void LoadFriendsData(FriendsDataLoadedCallback callback, params object[] values)
        {
            Load(ref _friendsDataWaiting, "/me/friends?fields=" + UserFields + ",installed", FriendsDataReceived, success =>
            {
                if (callback != null)
                {
                    callback(success, success ? FriendsData : null, values);
                }
            });
        }

        /// <summary>
        /// Loads the profiles of the given users; known ones are not asked for again. The callback
        /// gets every profile it could get, the ids that failed, and success when none failed.
        /// </summary>
        public void LoadUsersData(List<long> userIds, UsersDataLoadedCallback callback, params object[] values)
        {
            var usersData = new Dictionary<long, FacebookUser>();
            var failedIds = new List<long>();
            var idsToLoad = new List<long>();

            foreach (var userId in userIds.Distinct())
            {
                var user = GetUser(userId);
                if (user != null)
                {
                    usersData[userId] = user;
                }
                else
                {
                    idsToLoad.Add(userId);
                }
            }

            Action finish = () =>
            {
                if (callback != null)
                {
                    callback(failedIds.Count == 0, usersData, failedIds, values);
                }
            };

            if (idsToLoad.Count == 0)
            {
                finish();
                return;
            }

            var remaining = idsToLoad.Count;
            foreach (var userId in idsToLoad)
            {
                var id = userId;
                FB.API("/" + id.ToString(CultureInfo.InvariantCulture) + "?fields=" + UserFields, HttpMethod.GET, result =>
                {
                    var user = ParseUser(result);
                    if (user != null)
                    {
                        _users[user.UserId] = user;
                        usersData[id] = user;
                    }
                    else
                    {
                        failedIds.Add(id);
                    }

                    remaining--;
                    if (remaining == 0)
                    {
                        finish();
                    }
                });
            }
        }

        /// <summary>
        /// Asks whether the signed-in user likes the page.
        /// </summary>
        public void CheckIfUserLikedPage(string pageId, PageLikeCallback callback, params object[] values)
        {
            FB.API("/me/likes/" + pageId, HttpMethod.GET, result =>
            {
                var response = string.IsNullOrEmpty(result.Error) ? MiniJSON.JsonDecode(result.Text) as Hashtable : null;
                var likes = response != null ? response["data"] as ArrayList : null;
                if (likes == null)
                {
                    Debug.LogWarning("Could not check the like of page " + pageId + ": " + result.Error);
                }

                if (callback != null)
                {
                    callback(likes != null, likes != null && likes.Count > 0, values);
                }
            });
        }

        /// <summary>
        /// Posts on the signed-in user's wall; the callback gets the new post's id.
        /// </summary>
        public void MakeWallPostToProfile(WallPostArguments wallPostArguments, WallPostMadeCallback callback, params object[] values)
        {
            var formData = new Dictionary<string, string>
            {
                { "name", wallPostArguments.Name },
                { "description", wallPostArguments.Description },
                { "link", wallPostArguments.Link },
                { "picture", wallPostArguments.Picture }
            };

            FB.API("/me/feed", HttpMethod.POST, result =>
            {
                var response = string.IsNullOrEmpty(result.Error) ? MiniJSON.JsonDecode(result.Text) as Hashtable : null;
                var postId = response != null && response["id"] != null ? response["id"].ToString() : null;
                if (postId == null)
                {
                    Debug.LogWarning("Wall post failed: " + result.Error);
                }

                if (callback != null)
                {
                    callback(postId != null, postId, values);
                }
            }, formData);
        }

        /// <summary>
        /// Sends a game request (app request) to the given users; data travels with it.
        /// </summary>
        public abstract void SendGameRequest(string title, string message, List<long> recepientIds, string data, SentGameRequestCallback gameRequestCallback, params object[] values);

        /// <summary>
        /// Sends a game request to the friends the user picks in Facebook's own selector.
        /// </summary>
        public abstract void SendGameRequestWithFriendSelector(string title, string message, string data, SentGameRequestCallback gameRequestCallback, params object[] values);

        /// <summary>
        /// Starts the platform's sign-in for the comma-separated read permissions, asking for
        /// publish permission as well when publishPermission is true; ends by setting AccessToken.
        /// </summary>
        protected abstract void GetAccessToken(string permissions, bool publishPermission);

        protected abstract void DoLogout();

        /// <summary>
        /// Asks the Graph query unless a load of the same data is running already; done then waits
        /// for that load's answer.
        /// </summary>
        private static void Load(ref List<Action<bool>> waiting, string query, FacebookDelegate received, Action<bool> done)
        {
            if (waiting != null)
            {
                waiting.Add(done);
                return;
            }

            waiting = new List<Action<bool>> { done };
            FB.API(query, HttpMethod.GET, received);
        }

        /// <summary>
        /// Hands the answer to every callback waiting for the load and ends the load.
        /// </summary>
        private static void Answer(ref List<Action<bool>> waiting, bool success)
        {
            var answered = waiting;
            waiting = null;
            foreach (var done in answered)
            {
                done(success);
            }
        }

        private void CurrentUserDataReceived(FBResult result)
        {
            var user = ParseUser(result);
            if (user != null)
            {
                _users[user.UserId] = user;
                CurrentUserData = user;
                CurrentUserDataLoaded = true;
            }

            Answer(ref _currentUserDataWaiting, user != null);
        }

        private void FriendsDataReceived(FBResult result)
        {
            var response = string.IsNullOrEmpty(result.Error) ? MiniJSON.JsonDecode(result.Text) as Hashtable : null;
            var friends = response != null ? response["data"] as ArrayList : null;
            if (friends == null)
            {
                Debug.LogWarning("Could not load the Facebook friends: " + result.Error);
            }
            else
            {
                FriendsData = new List<FacebookUser>();
                foreach (var friendData in friends)
                {
                    var friend = ParseUser(friendData as Hashtable);
                    if (friend != null)
                    {
                        _users[friend.UserId] = friend;
                        FriendsData.Add(friend);
                    }
                }

                FriendIds = FriendsData.Select(friend => friend.UserId).ToList();
                FriendsDataWithApp = FriendsData.Where(friend => friend.HasAppInstalled).ToList();
                FriendIdsWithApp = FriendsDataWithApp.Select(friend => friend.UserId).ToList();
                FriendsDataLoaded = true;
            }

            Answer(ref _friendsDataWaiting, friends != null);
        }

        private static FacebookUser ParseUser(FBResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogWarning("Could not load a Facebook profile: " + result.Error);
                return null;
            }

            return ParseUser(MiniJSON.JsonDecode(result.Text) as Hashtable);
        }

        /// <summary>
        /// A user from a Graph object {"id", "first_name", "last_name", "gender",
        /// "picture": {"data": {"url"}}, "installed"}; null when it has no numeric id.
        /// </summary>
        private static FacebookUser ParseUser(Hashtable data)
        {
            long userId;
            if (data == null || data["id"] == null || !long.TryParse(data["id"].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out userId))
            {
                return null;
            }

            var gender = Gender.Unknown;
            var genderText = data["gender"] as string;
            if (genderText == "male")
            {
                gender = Gender.Male;
            }
            else if (genderText == "female")
            {
                gender = Gender.Female;
            }

            string thumbnailUrl = null;
            var picture = data["picture"] as Hashtable;
            var pictureData = picture != null ? picture["data"] as Hashtable : null;
            if (pictureData != null)
            {
                thumbnailUrl = pictureData["url"] as string;
            }

            return new FacebookUser(
                userId,
                data["first_name"] as string ?? string.Empty,
                data["last_name"] as string ?? string.Empty,
                gender,
                thumbnailUrl,
                null,
                data["installed"] is bool && (bool)data["installed"]);
        }
    }
}

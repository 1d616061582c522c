/*
 * Drives Facebook login through the static FacebookTF wrapper and announces the outcome with
 * LoggedInEvent and LoggedOutEvent. Login runs as a chain: the login response, then the current
 * user's data, then the friends' data, with each step reusing data already loaded. The last step
 * raises LoggedInEvent and checks whether the user likes the game's page. _isLoggingIn stops a
 * second login or a logout from starting while a chain runs, and each ending of the chain clears
 * it. A background-switch handler covers a return to the app without any login response by failing
 * the login after five seconds.
 */
using System.Collections;
using System.Collections.Generic;
using RalviTra.Library.Extensions;
using RalviTra.Library.Social.Facebook;
using UnityEngine;
using FennoRo.GamePlay;

namespace FennoRo.Network
{
    public class YetiFacebook
    {
        public delegate void LoggedInDelegate(FacebookTF facebook, LogInEventArgs eventArgs);
        /// <summary>
        /// Raised at each end of a login attempt, with Success false for failures and timeouts.
        /// </summary>
        public static event LoggedInDelegate LoggedInEvent;

        public delegate void LoggedOutDelegate(FacebookTF facebook);
        public static event LoggedOutDelegate LoggedOutEvent;

        public const string FacebookPageUrl = "http://www.facebook.com/examplegamepage";
        public const string FacebookPageId = "YOUR_FACEBOOK_PAGE_ID";

        private const long FacebookAppId = 0L;

        /// <summary>
        /// True from the start of LoginAndRetrieveData until the chain ends; while it is set, new
        /// logins and logouts are ignored.
        /// </summary>
        private static bool _isLoggingIn;

        /// <summary>
        /// The running five-second fallback; kept so that a login response can stop it.
        /// </summary>
        private static IEnumerator _noUrlDelay;

        /// <summary>
        /// Initialises FacebookTF before any member of this class first runs.
        /// </summary>
        static YetiFacebook()
        {
            FacebookTF.Init();
        }

        private static void OnLoggedInEvent(LogInEventArgs eventargs)
        {
            // Only a successful login is remembered, so a failed one does not auto-login at the
            // next start.
            if (eventargs.Success)
                GameManager.Instance.Settings.FacebookConnected = true;
            // The event is copied to a local first, so a handler that unsubscribes between the
            // check and the call cannot leave it null.
            var handler = LoggedInEvent;
            if (handler != null)
                handler(FacebookTF.Instance, eventargs);
        }

        private static void OnLoggedOutEvent()
        {
            GameManager.Instance.Settings.FacebookConnected = false;
            var handler = LoggedOutEvent;
            if (handler != null)
                handler(FacebookTF.Instance);
        }

        // Static properties

        public static bool IsLoggedIn
        {
            // Counts as logged in only once the session exists and both the user's data and the
            // friends' data are loaded.
            get { return FacebookTF.Instance.LoggedIn && FacebookTF.Instance.CurrentUserDataLoaded && FacebookTF.Instance.FriendsDataLoaded; }
        }

        // Login

        public static void LoginAndRetrieveData()
        {
            if (_isLoggingIn)
            {
                return;
            }
            // Without network the call returns without raising LoggedInEvent, so listeners hear
            // nothing.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return;
            }
            // Watching app switches from here on lets AppSwitched catch a return to the app that
            // brings no login response.
            NativeListener.BackgroundSwitchEvent += AppSwitched;
            _isLoggingIn = true;
            if (!FacebookTF.Instance.LoggedIn)
            {
                // Removing before adding keeps the handler subscribed once, even if an earlier
                // attempt left it attached.
                FacebookTF.Instance.FacebookLoginResponseEvent -= FacebookLoginResponseEvent;
                FacebookTF.Instance.FacebookLoginResponseEvent += FacebookLoginResponseEvent;
                FacebookTF.Instance.Login(Permissions.PublishStream);
            }
            else
            {
                // When already logged in, the chain runs directly, and null args tell the handler
                // there is no response to check or unsubscribe from.
                FacebookLoginResponseEvent(FacebookTF.Instance, null);
            }
        }

        public static void Logout()
        {
            // Ignored while a login chain runs; LoggedOutEvent fires only when a session was
            // actually ended here.
            if (_isLoggingIn)
            {
                return;
            }
            if (FacebookTF.Instance.LoggedIn)
            {
                FacebookTF.Instance.Logout();
                OnLoggedOutEvent();
            }
        }

        private static void FacebookLoginResponseEvent(FacebookTF facebook, FacebookLoginResponseEventArgs eventArgs)
        {
            // Any pending five-second fallback is stopped first, so it cannot report a failure
            // after this real response.
            CoroutineStarter.Instance.StopCoroutine(_noUrlDelay);
            NativeListener.BackgroundSwitchEvent -= AppSwitched;
            if (eventArgs != null)
            {
                facebook.FacebookLoginResponseEvent -= FacebookLoginResponseEvent;
                if (!eventArgs.Success)
                {
                    OnLoggedInEvent(new LogInEventArgs(false));
                    _isLoggingIn = false;
                    return;
                }
            }
            // Cached user data skips the load; the rest of the chain is the same either way.
            if (facebook.CurrentUserDataLoaded)
            {
                CurrentUserDataLoadedCallback(true, facebook.CurrentUserData);
            }
            else
            {
                facebook.LoadCurrentUserData(CurrentUserDataLoadedCallback);
            }
        }

        private static void CurrentUserDataLoadedCallback(bool success, FacebookUser currentUserData,
            params object[] values)
        {
            if (!success)
            {
                OnLoggedInEvent(new LogInEventArgs(false));
                _isLoggingIn = false;
                return;
            }
            if (FacebookTF.Instance.FriendsDataLoaded)
            {
                FriendsDataLoadedCallback(true, FacebookTF.Instance.FriendsData);
            }
            else
            {
                FacebookTF.Instance.LoadFriendsData(FriendsDataLoadedCallback);
            }
        }

        private static void FriendsDataLoadedCallback(bool success, List<FacebookUser> friendsData,
            params object[] values)
        {
            // The flag is cleared before LoggedInEvent, so a handler can start another login; the
            // page-like check runs even when the friends' data failed to load.
            _isLoggingIn = false;
            OnLoggedInEvent(new LogInEventArgs(success));
            FacebookTF.Instance.CheckIfUserLikedPage(FacebookPageId, OnPageLikeResponse, null);
        }

        private static void AppSwitched(BackgroundSwitchArgs eventArgs)
        {
            // Only a return to the foreground matters; going to the background is ignored.
            if (!eventArgs.Front)
            {
                return;
            }
            // Resuming without a login response within five seconds is treated as a cancelled
            // login; a second return restarts the wait.
            CoroutineStarter.Instance.StopCoroutine(_noUrlDelay);
            _noUrlDelay = NoUrlDelay();
            CoroutineStarter.Instance.StartCoroutine(_noUrlDelay);
        }

        private static IEnumerator NoUrlDelay()
        {
            yield return new WaitForSeconds(5);
            // Timing out detaches both handlers and clears the flag, so a late login response no
            // longer reaches this chain and a new login can start.
            FacebookTF.Instance.FacebookLoginResponseEvent -= FacebookLoginResponseEvent;
            NativeListener.BackgroundSwitchEvent -= AppSwitched;
            _isLoggingIn = false;
            OnLoggedInEvent(new LogInEventArgs(false));
        }

        private static void OnPageLikeResponse(bool success, bool userLikesPage, params object[] values)
        {
            // The reward flag follows userLikesPage directly, without looking at success.
            GameManager.Instance.Inventory.HasExtraGoldRewind = userLikesPage;
        }

        // What's on your mind

        public static void MakeWallPost(string title, string message, string pictureUrl, FacebookTF.WallPostMadeCallback callback, params object[] values)
        {
            // Without a full login the post is dropped and callback is never called.
            if (!IsLoggedIn)
            {
                return;
            }
            var wallArgs = new FacebookTF.WallPostArguments
            {
                Name = title,
                Description = message,
                Link = "http://www.game.example",
                Picture = pictureUrl
            };
            // Without publish permission the post waits for a later login response; with it, the
            // post goes out at once with null args.
            if (!FacebookTF.Instance.Permissions.IsSet(Permissions.PublishStream))
            {
                FacebookTF.Instance.FacebookLoginResponseEvent += (facebook, args) => FacebookLoginResponseAfterReadPermissions(facebook, args, callback, wallArgs, values);
            }
            else
            {
                FacebookLoginResponseAfterReadPermissions(FacebookTF.Instance, null, callback, wallArgs, values);
            }
        }

        private static void FacebookLoginResponseAfterReadPermissions(FacebookTF facebook, FacebookLoginResponseEventArgs eventArgs, FacebookTF.WallPostMadeCallback callback, FacebookTF.WallPostArguments wallArgs, params object[] values)
        {
            // Null args mean a direct call; a failed response drops the post without calling
            // callback.
            if (eventArgs != null && !eventArgs.Success)
            {
                return;
            }
            facebook.MakeWallPostToProfile(wallArgs, callback, values);
        }

        // Check if still connected

        public static ConnectionType StillConnected()
        {
            if (!IsLoggedIn)
            {
                return ConnectionType.NotConnected;
            }
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // Losing network while logged in logs out, which clears the stored connected flag
                // and raises LoggedOutEvent, unless a login chain is running.
                Logout();
                return ConnectionType.LostConnection;
            }
            return ConnectionType.Connected;
        }

        public enum ConnectionType
        {
            Connected,
            LostConnection,
            NotConnected,
        }
    }

    /// <summary>
    /// Carries the outcome of a login attempt to LoggedInEvent listeners.
    /// </summary>
    public class LogInEventArgs
    {
        public LogInEventArgs(bool success)
        {
            Success = success;
        }

        public bool Success { get; private set; }
    }
}

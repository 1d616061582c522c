using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using RalviTra.Library.Databases;
using RalviTra.Library.Social.Facebook;
using FennoRo.GamePlay;

namespace FennoRo.Network
{
    /// <summary>
    /// Holds the current user's challenges in memory and raises events as they load, complete, get
    /// created or are hidden. The list is rebuilt on every login or notification, and the hidden
    /// ids persist only through the statistics save.
    /// </summary>
    public class ChallengeManager
    {
        public delegate void ChallengeLoadedDelegate(ChallengeManager challenge, ChallengesLoaded eventArgs);
        public delegate void ChallengeDeletedDelegate(ChallengeManager sender, ChallengeDeletedArgs eventArgs);
        public delegate void ChallengeCompletedDelegate(ChallengeManager sender, ChallengeCompletedArgs eventArgs);
        public delegate void ChallengeCreatedDelegate(ChallengeManager sender, ChallengeCreatedArgs eventArgs);

        public event ChallengeLoadedDelegate ChallengesLoadedEvent;
        public event ChallengeDeletedDelegate ChallengeDeletedEvent;
        public event ChallengeCompletedDelegate ChallengeCompletedEvent;
        public event ChallengeCreatedDelegate ChallengeCreatedEvent;

        private readonly NetworkManager _networkParent;
        /// <summary>
        /// Ids hidden locally by DeleteChallenge. They are filtered out of every public view but
        /// never removed from _challenges, so a reload does not bring them back.
        /// </summary>
        private readonly List<int> _deletedChallenges = new List<int>();

        /// <summary>
        /// Null until the first login event fires. The view properties and ChallengeExists read it
        /// without a null check, so they throw if used before that point.
        /// </summary>
        private List<Challenge> _challenges;

        public ChallengeManager(NetworkManager networkParent)
        {
            // Subscribing here means every login triggers a full reload. The finalizer removes the
            // handler, but the static event keeps this instance reachable, so that removal only
            // runs once nothing else references it.
            YetiFacebook.LoggedInEvent += FacebookLoggedInEvent;
            _networkParent = networkParent;
        }

        public List<int> DeletedChallenges { get { return _deletedChallenges; } }

        public ReadOnlyCollection<IChallenge> Challenges
        {
            get
            {
                // A new snapshot list is built on each access, so changes made later do not show
                // up in a collection already returned.
                return new ReadOnlyCollection<IChallenge>((from c in _challenges where !_deletedChallenges.Contains(c.ChallengeId) select c).Select(a => a as IChallenge).ToList());
            }
        }

        public ReadOnlyCollection<IChallenge> CompletedChallenges
        {
            get
            {
                return new ReadOnlyCollection<IChallenge>((from c in _challenges where !_deletedChallenges.Contains(c.ChallengeId) where c.Status == ChallengeStatus.Completed select c).Select(a => a as IChallenge).ToList());
            }
        }

        public ReadOnlyCollection<IChallenge> UncompletedChallenges
        {
            get
            {
                return new ReadOnlyCollection<IChallenge>((from c in _challenges where !_deletedChallenges.Contains(c.ChallengeId) where c.Status != ChallengeStatus.Completed select c).Select(a => a as IChallenge).ToList());
            }
        }

        /// <summary>
        /// Lists all the challenges that have won the all challenges that have been completed.
        /// </summary>
        public ReadOnlyCollection<IChallenge> WonChallenges
        {
            get
            {
                var challenges = new List<IChallenge>();

                // Challenges already excludes hidden ids, so this extra check never skips
                // anything. Ownership decides which Winner value counts as a win: Starter when we
                // started the challenge, Target when we were challenged.
                foreach (var chal in Challenges)
                {
                    if (_deletedChallenges.Contains(chal.ChallengeId)) continue;

                    if (chal.Status != ChallengeStatus.Completed) continue;

                    //If this is our challenge
                    if (chal.ChallengeStarterId == FacebookTF.Instance.CurrentUserId)
                    {
                        //And the result of this challenge was we won
                        if (chal.Winner == ChallengeWinner.Starter)
                        {
                            //Notify user that they won
                            challenges.Add(chal);
                            continue;
                        }
                    }
                    else
                    {
                        //If the result of this challenge was we won
                        if (chal.Winner == ChallengeWinner.Target)
                        {
                            //Notify user that they won
                            challenges.Add(chal);
                            continue;
                        }
                    }
                }
                return new ReadOnlyCollection<IChallenge>(challenges);
            }
        }

        /// <summary>
        /// Lists all the challenges that have been lost out of all challenges that have been completed.
        /// </summary>
        public ReadOnlyCollection<IChallenge> LostChallenges
        {
            get
            {
                var challenges = new List<IChallenge>();

                // Mirror of WonChallenges with the winner sides swapped. A completed challenge
                // whose Winner is neither Starter nor Target appears in neither list.
                foreach (var chal in Challenges)
                {
                    if (_deletedChallenges.Contains(chal.ChallengeId)) continue;

                    if (chal.Status != ChallengeStatus.Completed) continue;

                    //If this is our challenge
                    if (chal.ChallengeStarterId == FacebookTF.Instance.CurrentUserId)
                    {
                        //And the result of this challenge was we lost
                        if (chal.Winner == ChallengeWinner.Target)
                        {
                            challenges.Add(chal);
                            continue;
                        }
                    }
                    else
                    {
                        //If the result of this challenge was we lost
                        if (chal.Winner == ChallengeWinner.Starter)
                        {
                            challenges.Add(chal);
                            continue;
                        }
                    }
                }
                return new ReadOnlyCollection<IChallenge>(challenges);
            }
        }

        private void OnChallengesLoadedEvent(ChallengesLoaded eventargs)
        {
            ChallengeLoadedDelegate handler = ChallengesLoadedEvent;
            if (handler != null)
            {
                handler(this, eventargs);
            }
        }

        private void OnChallengeDeleted(ChallengeDeletedArgs eventArgs)
        {
            ChallengeDeletedDelegate handler = ChallengeDeletedEvent;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        private void OnChallengeCompleted(ChallengeCompletedArgs eventArgs)
        {
            ChallengeCompletedDelegate handler = ChallengeCompletedEvent;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        private void OnChallengeCreated(ChallengeCreatedArgs eventArgs)
        {
            // The achievement unlock runs before any listener is notified, and only on successful
            // creation, because only CreationCallback calls this method.
            _networkParent.AchievementManager.UnlockAchievement("grp.YSG_ChallengeAFriend", null);

            ChallengeCreatedDelegate handler = ChallengeCreatedEvent;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        ~ChallengeManager()
        {
            YetiFacebook.LoggedInEvent -= FacebookLoggedInEvent;
            GameManager.Instance.NotificationReceivedEvent -= NotificationReceived;
            _deletedChallenges.Clear();
        }

        /// <summary>
        /// Initialize subscribes to game notifications so the challenges get refreshed.
        /// </summary>
        public void Initialize()
        {
            GameManager.Instance.NotificationReceivedEvent += NotificationReceived;
        }

        private void NotificationReceived(GameManager sender, NotificationReceivedArgs eventArgs)
        {
            LoadAllChallenges();
        }

        /// <summary>
        /// Loads all challenges that the current user is part of from the Facebook.
        /// </summary>
        public void LoadAllChallenges()
        {
            if (!YetiFacebook.IsLoggedIn) return;

            // Reuses the login handler with a synthetic success result, so a manual reload follows
            // exactly the same path as a fresh login.
            FacebookLoggedInEvent(FacebookTF.Instance, new LogInEventArgs(true));
        }

        /// <summary>
        /// Loads in all the game challenges
        /// </summary>
        private void FacebookLoggedInEvent(FacebookTF facebook, LogInEventArgs eventArgs)
        {
            // The list is replaced before the result is known. A failed login leaves an empty list
            // rather than the old challenges.
            _challenges = new List<Challenge>();

            if (!eventArgs.Success)
            {
                OnChallengesLoadedEvent(new ChallengesLoaded(false));
                return;
            }
            GameManager.Instance.DatabaseConnection.GetUserChallenges(facebook.CurrentUserId, CallbackGetAllChallenges);
        }

        /// <summary>
        /// Callback for when get user challenges is returned from the database for use. It will 
        /// take all valid challenges and place it in the local challenge list
        /// </summary>
        private void CallbackGetAllChallenges(bool success, object list, params object[] values)
        {
            if (!success)
            {
                //Something went wrong loading
                OnChallengesLoadedEvent(new ChallengesLoaded(false));
                return;
            }

            var challenges = list as ArrayList;

            // A successful result that is not an ArrayList returns without raising the loaded
            // event, so listeners waiting on it are never notified.
            if (challenges == null)
            {
                return;
            }

            _challenges.Clear();

            // The cast throws if any row is not a Hashtable. That exception aborts the whole load
            // and no event fires.
            foreach (Hashtable table in challenges)
            {
                var challenge = CreateChallengeFromTable(table);

                if (challenge == null) continue;
                _challenges.Add(challenge);
            }

            OnChallengesLoadedEvent(new ChallengesLoaded(true));
        }

        /// <summary>
        /// Converts a single row in the database read into a single challenge type.
        /// </summary>
        /// <returns>A challenge of some kind will be returned if the data can be parsed, else null is returned.</returns>
        private static Challenge CreateChallengeFromTable(Hashtable table)
        {
            // Any missing key, unparsable number or null value lands in the catch. The row is
            // dropped instead of failing the whole load.
            try
            {
                Challenge challenge;

                var chalType = (ChallengeType)(int.Parse(table["type"].ToString()));

                // Type values without a matching case are skipped, so an unknown challenge kind
                // from the server is ignored rather than mapped to a default.
                switch (chalType)
                {
                    case ChallengeType.BeatTheScore:
                        challenge = new ScoreChallenge();
                        break;
                    case ChallengeType.SuperTimeAttack:
                        challenge = new SuperTimeChallenge();
                        break;
                    case ChallengeType.TimeAttack:
                        challenge = new TimeChallenge();
                        break;
                    case ChallengeType.Yeti:
                        challenge = new YetiChallenge();
                        break;
                    default:
                        return null;
                }
                challenge.ChallengeId = int.Parse(table["challenge_id"].ToString());
                challenge.ChallengeStarterId = long.Parse(table["starter_user_id"].ToString());
                challenge.ChallengeTargetId = long.Parse(table["target_user_id"].ToString());
                challenge.ChallengeValue = table["data"].ToString();
                challenge.Status = (ChallengeStatus)(int.Parse(table["status"].ToString()));
                challenge.Winner = (ChallengeWinner)(int.Parse(table["winner"].ToString()));
                challenge.GhostFile = table["ghost_file"].ToString();

                //Verifify user is still a friend
                if (challenge.ChallengeStarterId != FacebookTF.Instance.CurrentUserId && !FacebookTF.Instance.FriendIds.Contains(challenge.ChallengeStarterId))
                    return null;

                if (challenge.ChallengeTargetId != FacebookTF.Instance.CurrentUserId && !FacebookTF.Instance.FriendIds.Contains(challenge.ChallengeTargetId))
                    return null;

                return challenge;
            }
            catch
            {
                return null;
            }   
        }

        /// <summary>
        /// Complete a challenge that was either lost or won. This will update the facebook database associated
        /// with the challenge. You must have the IChallenge value to ensure the challenge is the one you want to
        /// complete.
        /// </summary>
        public void CompleteChallenge(int challengeId, string challengeValue, Action<Error, object[]> callback = null, params object[] param)
        {
            if (!YetiFacebook.IsLoggedIn)
            {
                if (callback != null)
                {
                    callback(Error.NotAuthenticated, param);
                }
                return;
            }

            // When the id is not found, ChallengeExists has already reported IdNotFound to the
            // callback, so this method just stops.
            var chal = ChallengeExists(challengeId, callback, param);

            if (chal == null) return;
            
            //attempt to Complete the challenge
            var chalResult = chal.Complete(FacebookTF.Instance.CurrentUserId, challengeValue);
            OnChallengeCompleted(new ChallengeCompletedArgs(chalResult));

            // Produces a display name such as "Ana B." from "Ana Bell". Substring throws if
            // LastName is empty.
            var chalName = FacebookTF.Instance.CurrentUserData.FirstName + " " + FacebookTF.Instance.CurrentUserData.LastName.Substring(0, 1) + ".";

            //Update the challenge
            GameManager.Instance.DatabaseConnection.UpdateChallenge(chalName, chal, (success, values) => CallbackUpdateChallenge(success, callback, values), param);

            // The win achievement is unlocked right away, whatever the outcome of the database
            // update.
            if (chalResult)
                _networkParent.AchievementManager.UnlockAchievement("grp.YSG_ChallengeWin", null);

        }

        /// <summary>
        /// Fails a challenge for the player by completing it with an impossible value.
        /// This will be treated the same as the destination user being unable to complete the challenge.
        /// </summary>
        public void FailChallenge(int challengeId, Action<Error, object[]> callback, params object[] param)
        {
            var challenge = ChallengeExists(challengeId, callback, param);

            if (challenge == null) return;
            
            //If its a score challenge complete with  0point
            var chalValue = string.Empty;


            if (challenge is ScoreChallenge)
            {
                // A score of 0 cannot beat any positive target.
                chalValue = ScoreChallenge.BuildValueString(((ScoreChallenge)challenge).LevelName, 0);
            }
            else if (challenge is TimeChallenge)
            {
                // float.MaxValue is slower than any real run, so a time challenge completed with
                // it always loses.
                chalValue = TimeChallenge.BuildValueString(((TimeChallenge)challenge).LevelName, float.MaxValue);
            }

            CompleteChallenge(challenge.ChallengeId, chalValue, callback, param);
        }

        /// <summary>
        /// Callback once the database has returned a response for updating a challenge. If this isn't successful
        /// no other functions can be used/activated
        /// </summary>
        private void CallbackUpdateChallenge(bool success, Action<Error, object[]> callback, params object[] values)
        {
            //refresh the challenges for the local user
            LoadAllChallenges();

            if (callback == null) return;

            callback(success ? Error.None : Error.PostFailed, values);
        }

        /// <summary>
        /// Create a challenge with an accepted Facebook request. Once this function is called for the first time a request
        /// will be sent. After a challenge is accepted the CreateChallenge function will be called for the client who created
        /// the challenge to create the correct database entry.
        /// 
        /// Currently operating the facebook request to the async function.
        /// </summary>
        public void CreateChallengeWithRequest(Challenge challenge, List<Hashtable> ghostData, Action<Error, object[]> callback, params object[] param)
        {
            // Reserves a server id first. The game request then carries that id as its data so the
            // recipient can match it.
            var targets = new List<long>() { challenge.ChallengeTargetId };

            GameManager.Instance.DatabaseConnection.ReserveChallengeId(challenge.ChallengeType, ChallengeIdReserved, targets, challenge, ghostData, callback, param);
        }

        private void ChallengeIdReserved(bool success, object list, params object[] values)
        {
            if (!success)
            {
                var failCallback = values[3] as Action<Error, object[]>;
                if (failCallback != null)
                    failCallback(Error.PostFailed, values[4] as object[]);
                return;
            }

            // The reserve call returns the new id in its result object. values is the payload
            // passed through from CreateChallengeWithRequest: targets, challenge, ghostData,
            // callback, param.
            var cId = int.Parse(list.ToString());
            var targets = values[0] as List<long>;

            // cId is prepended to the payload, so GameRequestCallback reads it at index 0 and the
            // remaining items shift up by one.
            FacebookTF.Instance.SendGameRequest("Sent score challenge.", "Try to beat my score!", targets, cId.ToString(CultureInfo.InvariantCulture), GameRequestCallback, cId, values[1], values[2], values[3], values[4]);
        }

        private void GameRequestCallback(bool success, params object[] values)
        {
            var challengeId = (int)values[0];
            var challenge = values[1] as Challenge;
            var ghosts = values[2] as List<Hashtable>;
            var callback = values[3] as Action<Error, object[]>;
            var parameters = values[4] as object[];   

            if (!success)
            {
                //Action was canceled, no changes in database
                if (callback != null)
                    callback.Invoke(Error.Canceled, parameters);

                // A cancelled request frees the reserved id, so no challenge is left in the
                // database without a request behind it.
                GameManager.Instance.DatabaseConnection.DeleteChallenge(challengeId, null);
                return;
            }

            //Accepted, create challenge in database.
            CreateChallenge(challengeId, challenge, ghosts, callback, parameters);
        }

        /// <summary>
        /// Create a challenge without a reserved challenge Id.
        /// </summary>
        public void CreateChallenge(Challenge challenge, List<Hashtable> ghostData, Action<Error, object[]> callback, params object[] param)
        {
            // -1 stands for "no reserved id".
            CreateChallenge(-1, challenge, ghostData, callback, param);
        }

        public void CreateChallenge(int challengeId, Challenge challenge, List<Hashtable> ghostData, Action<Error, object[]> callback, params object[] param)
        {
            if (!YetiFacebook.IsLoggedIn) {
                if (callback != null) {
                    callback(Error.NotAuthenticated, param);
                }
                return;
            }

            //Inject challenger id into the valeu
            challenge.ChallengeStarterId = FacebookTF.Instance.CurrentUserId;
            challenge.ChallengeId = challengeId;

            //SEE RELEASE NOTES: We will no longer save ghosts in challenges... challenges will challenge ghosts on your system.
            challenge.GhostFile = string.Empty;

            //User name the server could care less about for challenges.
            var chalName = FacebookTF.Instance.CurrentUserData.FirstName + " " + FacebookTF.Instance.CurrentUserData.LastName.Substring(0, 1) + ".";

            GameManager.Instance.DatabaseConnection.CreateChallenge(chalName, challenge, ghostData, (success, values) => CreationCallback(success, callback, values), param);


        }

        /// <summary>
        /// Callback for when the createChallenge function is completed on the database.
        /// </summary>
        private void CreationCallback(bool success, Action<Error, object[]> callback, params object[] values)
        {
            // The caller is told the result before the created event and the reload happen.
            if (callback != null)
            {
                callback(success ? Error.None : Error.PostFailed, values);
            }

            if (!success) return;

            //Challenge created, post notification
            OnChallengeCreated(new ChallengeCreatedArgs());
            LoadAllChallenges();
        }

        public void UpdateChallenge(IChallenge challenge, Action<Error, object[]> callback = null, params object[] values)
        {
            // Unlike the other paths, this sends only the first name, without the last initial.
            var chalName = FacebookTF.Instance.CurrentUserData.FirstName;

            GameManager.Instance.DatabaseConnection.UpdateChallenge(chalName, challenge, (succes, vals) => DatabaseCallback(succes, callback, vals), values);
        }

        public void UpdateChallengeWithGhost(Challenge challenge, List<Hashtable> ghostData, Action<Error, object[]> callback = null, params object[] values)
        {
            //SEE RELEASE NOTES... We will no longer save ghosts in challenges.
            challenge.GhostFile = string.Empty;

            var chalName = FacebookTF.Instance.CurrentUserData.FirstName + " " + FacebookTF.Instance.CurrentUserData.LastName.Substring(0, 1) + ".";

            // Saving a challenge with new ghost data goes through the database's create call, not
            // its update call.
            GameManager.Instance.DatabaseConnection.CreateChallenge(chalName, challenge, ghostData, (succes, vals) => DatabaseCallback(succes, callback, vals), values);
        }

        private void DatabaseCallback(bool success, Action<Error, object[]> callback, params object[] values)
        {
            if (callback == null) return;

            callback(success ? Error.None : Error.PostFailed, values);
        }

        /// <summary>
        /// The function will mark a challenge as deleted, preventing it from loading in the future. This is not a permanent deletion
        /// of the challenge. Currently we still read in the challenge but are not yet complete in the support to delete it from
        /// the server.
        /// </summary>
        /// <param name="challengeId"></param>
        public void DeleteChallenge(int challengeId)
        {
            var chal = ChallengeExists(challengeId, null);

            if (chal == null) return;
            // Hiding the same challenge twice is a no-op and raises no second event.
            if (_deletedChallenges.Contains(challengeId))
                return;

            _deletedChallenges.Add(challengeId);
            // The hidden list is persisted through the statistics save, which presumably reads it
            // back through DeletedChallengesToArrayList.
            GameManager.Instance.Statistics.SaveStatistics();

            OnChallengeDeleted(new ChallengeDeletedArgs(chal));
        }

        /// <summary>
        /// Takes the serialized deleted challenges that have been converted to an array list for saving.
        /// </summary>
        public ArrayList DeletedChallengesToArrayList()
        {
            var list = new ArrayList();

            foreach (var id in _deletedChallenges)
            {
                var i = id;

                //verify they arent' null prior to call all as they will not be loded in yet.
                if (_challenges != null && _challenges.Count > 0 && _challenges.All(c => c.ChallengeId != i))
                    continue;

                list.Add(id);
            }
                

            return list;
        }

        private Challenge ChallengeExists(int challengeId, Action<Error, object[]> callback, params object[] param)
        {
            // Throws if called before the first login has set _challenges.
            var chal = _challenges.FirstOrDefault(c => c.ChallengeId == challengeId);

            if (chal == null && callback != null)
            {
                callback(Error.IdNotFound, param);
            }
            return chal;
        }
    }

    public class ChallengesLoaded
    {
        public ChallengesLoaded(bool success)
        {
            Success = success;
        }

        public bool Success { get; private set; }
    }

    public class ChallengeDeletedArgs
    {
        public ChallengeDeletedArgs(IChallenge deletedChallenge)
        {
            DeletedChallenge = deletedChallenge;
        }

        public IChallenge DeletedChallenge { get; private set; }
    }

    public class ChallengeCompletedArgs
    {
        public ChallengeCompletedArgs(bool won)
        {
            Won = won;
        }

        public bool Won { get; private set; }
    }

    public class ChallengeCreatedArgs { }
}

/*
 * Describes a recorded ghost run. Create turns a hashtable of run data into a multiplayer ghost,
 * and FileName expands the stored bare name into a server path. Setting the Facebook user ID also
 * asks the Facebook library to load that user's data at once, on every assignment.
 */
using System;
using System.Collections;

using UnityEngine;

namespace FennoRo
{
    public class GhostFile
    {
        public enum GhostType { Multiplayer, Challenge }

        /// <summary>
        /// Holds the bare name: the setter strips every ".ghost" from the given text, so
        /// "run.ghost" is stored as "run".
        /// </summary>
        private string _fileName;
        public string FileName
        {
            get
            {
                string baseUrl = "api.ghostruns.example/ghost_files/";

                if (UnityEngine.Debug.isDebugBuild) // is development build
                {
                    baseUrl = "api-dev.ghostruns.example/ghost_files/";
                }

                // Development builds use a separate host. A challenge ghost named run resolves to
                // the host plus challenges/run.ghost, and an unknown type gives the bare name.
                switch (FileType)
                {
                    case GhostType.Challenge:
                        return baseUrl + "challenges/" + _fileName + ".ghost";
                    case GhostType.Multiplayer:
                        return baseUrl + "multiplayer/" + _fileName + ".ghost";
                    default:
                        return _fileName;
                }
            }
            set { _fileName = value.Replace(".ghost", string.Empty); }
        }

        public int Score { get; set; }

        public float Time { get; set; }

        public GhostType FileType { get; set; }

        private long _facebookUser;
        public long FacebookUser
        {
            get { return _facebookUser; }
            set
            {
                _facebookUser = value;
                RalviTra.Library.Social.Facebook.FacebookTF.Instance.LoadUsersData(new System.Collections.Generic.List<long>() { FacebookUser }, null);
            }
        }

        public static GhostFile Create(Hashtable data)
        {
            // Any missing key or unparsable value is logged and yields null, so callers must check
            // the result.
            try
            {
                string ghostFile = data["ghost_file"].ToString();
                int score = Int32.Parse(data["score"].ToString());
                float time = Single.Parse(data["time"].ToString());
                long facebookUser = Int64.Parse(data["facebook_id"].ToString());

                return new GhostFile { FileName = ghostFile, Score = score, Time = time, FileType = GhostType.Multiplayer, FacebookUser = facebookUser };
            }
            catch (Exception e)
            {
                Debug.LogError("Could not convert hashtable to a ghost file." + Environment.NewLine + e);
            }

            return null;
        }
    }
}

/*
 * Drives a non-player yeti that replays a downloaded ghost recording. Start launches a timeout and
 * a file download and sets the body up at a fixed position under the level. The download callback
 * unpacks JSON holding the recorded frames and the ghost's equipment, then waits for the level to
 * enter Playing before starting playback, which Update advances every frame. A failure or the
 * timeout destroys the ghost, and each of these outcomes sets LevelManager.GhostLoaded to true.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RalviTra.Library.Net;
using FennoRo.GamePlay;

public class YetiGhost : Yeti
{
    private RecordData _ghostDataPlayer;

    private const float DownloadTimeOut = 8.0f;

    public override void OnDestroy()
    {
        base.OnDestroy();
        GameManager.Instance.LevelManager.LevelStateChangedEvent -= LevelStateChangedEvent;
    }

    public void Start()
    {
        // Because disconnecting the download makes coroutines stop on GameObjects that have just been disabled, first start the timeout and then the download
        StartCoroutine("TimeOut");

        // The ghost variant is used so that SetEquipment can be called on it after the download.
        AppearanceManager = GetComponent<YetiGhostAppearanceManager>();

        FileDownloader downloader = gameObject.AddComponent<FileDownloader>();
        // Debug builds fetch over plain HTTP and other builds over HTTPS. The downloader component
        // is passed as an extra value so the callback can remove it.
        if (Debug.isDebugBuild)
        {
            downloader.Download(Protocol.Http, GameManager.Instance.GhostFile.FileName, FileDownloadedCallback, downloader);
        }
        else
        {
            downloader.Download(Protocol.Https, GameManager.Instance.GhostFile.FileName, FileDownloadedCallback, downloader);
        }

        foreach (var rB in RigidBodies)
        {
            rB.isKinematic = false;
        }
        // The other bodies stay dynamic while the main body is kinematic and is not pushed by the
        // physics simulation.
        MainRigidbody.isKinematic = true;

        StopPhysics();

        Transform.position = new Vector3(0, 0, 0.6f);
        Transform.parent = GameManager.Instance.LevelManager.Transform;

        // Recorded after the position and parent are set, so it reflects the placed start.
        StartZPosition = Transform.position.z;
    }

    private void FileDownloadedCallback(bool success, string fullFileName, WWW www, params object[] values)
    {
        // The timeout can be stopped by name because it was started with the string form of
        // StartCoroutine.
        StopCoroutine("TimeOut");
        FileDownloader downloader = values[0] as FileDownloader;
        if (downloader != null)
        {
            Destroy(downloader);
        }

        if (success)
        {
            // The zip entry named ghost is decoded as UTF-16 text (Encoding.Unicode) before JSON
            // parsing. If the result is not a JSON object, the cast gives null and the ghost is
            // destroyed.
            byte[] json = SharpZipWrapper.GetFileInZip(www.bytes, "ghost");
            string jsonString = System.Text.Encoding.Unicode.GetString(json);
            System.Collections.Hashtable hashTable = RalviTra.Library.IO.MiniJSON.JsonDecode(jsonString) as System.Collections.Hashtable;
            if (hashTable != null)
            {
                // The recorder gets this ghost and the ghost_data frame list. The equipment ids
                // are then applied to the ghost's looks.
                _ghostDataPlayer = new RecordData(this, hashTable["ghost_data"] as ArrayList);

                YetiGhostAppearanceManager ghostAppearanceManager = AppearanceManager as YetiGhostAppearanceManager;
                if (ghostAppearanceManager != null)
                {
                    ghostAppearanceManager.SetEquipment(hashTable["equipment"] as ArrayList);
                }

                GameManager.Instance.LevelManager.LevelStateChangedEvent += LevelStateChangedEvent;
            }
            else
            {
                DestroyImmediate(this.gameObject);
            }
        }
        else
        {
            DestroyImmediate(this.gameObject);
        }
        // Reached on success and on both failure branches, so the level learns the ghost attempt
        // is over either way.
        GameManager.Instance.LevelManager.GhostLoaded = true;
    }

    private IEnumerator TimeOut()
    {
        // After 8 seconds without a callback the ghost is given up and destroyed.
        yield return new WaitForSeconds(DownloadTimeOut);
        GameManager.Instance.LevelManager.GhostLoaded = true;
        DestroyImmediate(this.gameObject);
    }

    public void Update()
    {
        if (_ghostDataPlayer == null) return;
        _ghostDataPlayer.Update();
    }

    #region YetiBehaviour Overrides

    public override void RewindStarted()
    {
        // don't do anything, because the ghosts don't rewind
    }

    public override void RewindEnded()
    {
        // don't do anything, because the ghosts don't rewind
    }

    #endregion

    #region Playing The Ghost

    private void LevelStateChangedEvent(LevelManager levelManager, LevelStateChangedEventArgs eventArgs)
    {
        // Only the first switch to Playing is handled. The handler then unsubscribes, so later
        // state changes do not restart playback.
        if (eventArgs.NewState != LevelManager.State.Playing) { return; }
        GameManager.Instance.LevelManager.LevelStateChangedEvent -= LevelStateChangedEvent;

        _ghostDataPlayer.StartRecordData();

        if (!GameManager.Instance.ShowGhostPreview) { return; }
        StartCoroutine("WaitForEndOfReplay");
    }

    private IEnumerator WaitForEndOfReplay()
    {
        // Starts the transition 1.5 seconds before the replay ends, so a 20-second ghost triggers
        // it at 18.5 seconds.
        yield return new WaitForSeconds(_ghostDataPlayer.TotalLength - 1.5f);
        GameManager.Instance.TransitionManager.StartTransition(FadeDone);
    }

    private void FadeDone(bool finished, params object[] values)
    {
        // When the transition reports it has not finished, the replay restarts, the wait is
        // scheduled again and the transition resumes, so the preview loops.
        if (!finished)
        {
            _ghostDataPlayer.StartRecordData();
            StartCoroutine("WaitForEndOfReplay");
            GameManager.Instance.TransitionManager.ContinueTransition();
        }
    }

    public void ResetRecorder()
    {
        _ghostDataPlayer.StartRecordData();
        // After restarting playback, any pending end-of-replay transition is cancelled.
        StopCoroutine("WaitForEndOfReplay");
    }

    #endregion
}

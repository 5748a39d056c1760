/*
 * Keeps a persistent status bar on screen. When notifications are enabled, it polls the server
 * every 10 seconds while the user is signed in. Each result goes through Core.EnqueueTask: the
 * first notification's LastUpdated becomes Core.LastNotification, and FriendsInbox turns on if any
 * Friendship notification is newer than Core.LastFriendInboxView. OnGUI draws the header and
 * status textures, an icon for each inbox flag, the coin count and the user name.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Cyvanix.Cobitto.Net;

class Status : MonoBehaviour
{
    public Texture2D StatusTexture;
    public Texture2D HeaderTexture;
    public Texture2D AlertTexture;
    public Texture2D GroupsTexture;
    public Texture2D BalloonTexture;
    public Texture2D CoinTexture;
    public GUIStyle LeftLabelStyle;
    public GUIStyle RightLabelStyle;

    bool destroyed = false;

    bool FriendsInbox = false;
    bool GroupsInbox = false;
    bool TalkInbox = false;

    void Start ()
    {
        if (!Core.AvoidDuplication(this))
        {
            DontDestroyOnLoad(this);

            if (Core.NotificationEnabled)
            {
                StartCoroutine(GetNotifications());
            }
        }
    }

    void OnDestroy()
    {
        Debug.Log("Status destroyed");
    }

    /// <summary>
    /// Loops until destroyed is true. The wait runs whether or not the user is signed in, so
    /// sign-in is rechecked every 10 seconds.
    /// </summary>
    IEnumerator GetNotifications()
    {
        while (true)
        {
            if (destroyed)
            {
                yield break;
            }
            if (Core.Client.IsSignedIn)
            {
                Core.Client.GetNotifications(Range.CreateDefault(10), (Result<List<Notification>> react, Exception ex) =>
                {
                    if (Core.TestResult(react, ex) && react.Content != null)
                    {
                        // This catch covers only the EnqueueTask call; an exception inside the
                        // queued lambda is thrown later, when the task runs.
                        try
                        {
                            Core.EnqueueTask(() =>
                            {
                                Debug.Log("GetNotifications : " + react.Content.Count);
                                react.Content.ForEach(i => Debug.Log(string.Format("{0} {1} {2} {3}", i.Id, i.Name, i.Body, i.LastUpdated)));
                                var lastFriendInboxView = Core.LastFriendInboxView;

                                // The first entry is taken as the newest; with an empty list,
                                // Core.LastNotification keeps its previous value.
                                var latestNotification = react.Content.FirstOrDefault();
                                if (latestNotification != null)
                                {
                                    Core.LastNotification = latestNotification.LastUpdated;
                                }

                                Debug.Log(string.Format("Polling Notification: LastNotification = {0}, LastFriendInboxView = {1}", Core.LastNotification, lastFriendInboxView));
                                // for friend
                                FriendsInbox = react.Content.Exists(i => i.Type == "Friendship" && i.LastUpdated > Core.LastFriendInboxView);
                            });
                        }
                        catch (Exception ex1)
                        {
                            Debug.Log(ex1);
                        }
                    }
                });
            }
            yield return new WaitForSeconds(10);
        }

    }

    void OnGUI()
    {
        Core.SetGUIMatrix();
        // Depth 1000 draws over the wallpaper scripts, which use 2000.
        GUI.depth = 1000;

        var width = 700;

        // The 700-wide header is right-aligned, so with Core.Width 1920 it starts at x = 1220.
        GUI.DrawTexture(new Rect(Core.Width - width, 0, width, 212), HeaderTexture);

        GUI.DrawTexture(new Rect(0, 0, Core.Width, 160), StatusTexture);

        // The icons sit in 60-pixel slots at x 760, 820 and 880, and the coin is at 960 with the
        // money label to its right.
        if (FriendsInbox)
        {
            GUI.DrawTexture(new Rect(760, 40, 60, 60), AlertTexture);
        }
        if (GroupsInbox)
        {
            GUI.DrawTexture(new Rect(820, 40, 60, 60), GroupsTexture);
        }
        if (TalkInbox)
        {
            GUI.DrawTexture(new Rect(880, 40, 60, 60), BalloonTexture);
        }
        if (Core.NotificationEnabled)
        {
            GUI.DrawTexture(new Rect(960, 40, 60, 60), CoinTexture);

            GUI.Label(new Rect(1004, 42, 216, 60), Core.Money.ToString(), RightLabelStyle);
        }
        GUI.Label(new Rect(254, 40, 380, 60), Core.SafeFrenbeeName, LeftLabelStyle);
    }
}

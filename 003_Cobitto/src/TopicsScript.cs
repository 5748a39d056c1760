/*
 * Topic list scene: signs in, then requests the topics, and replaces the empty list with one
 * button per topic once a valid response arrives. The two callbacks are nested, so topics are
 * requested only after sign-in passes Core.Test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class TopicsScript : SceneScript
{
    List<Topic> topics = new List<Topic>();
    /// <summary>
    /// Starts empty so OnGUI has a list to draw before the response arrives.
    /// </summary>
    ItemList list = new ItemList(0) { Items = new List<ItemFolder>(0) };
    
	public override void Initialize()
	{
        Core.SignIn((result, ex) =>
        {
            if (Core.Test(result, ex))
            {
                Core.Client.GetTopics(delegate(Result<List<Topic>> react, System.Exception ex2)
                {
                    if (Core.Test(react, ex2)
                        && react.Content != null)
                    {
                        topics = react.Content;
                        list = new ItemList(0)
                        {
                            Items = topics.ConvertAll<ItemFolder>(topic =>
                            {
                                return new ItemFolder(2)
                                {
                                    GUI = (item, selected) =>
                                    {
                                        // Each button shows the topic as "[channel] content" at a
                                        // fixed width of 1024.
                                        Core.Button(string.Format("[{0}] {1}", topic.Channel, topic.Content), selected, Buttons.O, KeyCode.Return, GUILayout.Width(1024f));
                                        return false;
                                    },
                                };
                            })
                        };
                    }
                });
            }
        });
    }

    private void OnGUI()
    {
		Core.SetGUIMatrix();
		
		// The back button is drawn outside the body, and the list is drawn between BeginBody and
		// EndBody.
		Core.OnBackGUI();
		Core.BeginBody();
        list.OnGUI();
        Core.EndBody();
	}
}

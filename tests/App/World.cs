// The stand-in engine as the App tests share it: a persistent ResourcesScript (the input hub whose
// Update runs Core's task queue, as in the first scene), a scene loader that records the scenes it
// is asked for, and quiet logs. The engine and Core keep their state in statics, so the App tests
// run one at a time (collection "App").
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Tests.App
{
    static class World
    {
        public static readonly List<string> Loaded = new List<string>();

        static World()
        {
            StandIn.LogWriter = TextWriter.Null;
            StandIn.SceneLoader = name => Loaded.Add(name);
            new GameObject("Resources").AddComponent<ResourcesScript>();
        }

        public static void Frame()
        {
            StandIn.RunFrame(0.02f);
        }

        /// <summary>Runs frames until the condition holds (true) or the seconds are over (false).</summary>
        public static bool RunUntil(Func<bool> condition, double seconds = 10)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !condition(); System.Threading.Thread.Sleep(5))
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Frame();
            }
            return true;
        }

        /// <summary>A game object whose OnGUI runs the code, as a screen script's does.</summary>
        public static GameObject Draw(Action gui)
        {
            GameObject probe = new GameObject("Probe");
            probe.AddComponent<Probe>().Gui = gui;
            return probe;
        }
    }

    public class Probe : MonoBehaviour
    {
        public Action Gui;

        void OnGUI()
        {
            Gui();
        }
    }
}

using System;
using Game;

namespace Tests
{
    /// <summary>
    /// The game object as Program.Main creates it, started once for the tests of the "Game" collection.
    /// Its first frame runs Initialize and LoadContent until the code first reads a hidden pool
    /// (the preview's CreateWorldOptions); Stop holds that exception and StopTrace its trace then
    /// (the runtime throws that one exception again at every later read of the pool, which
    /// rewrites its trace).
    /// </summary>
    static class GameStart
    {
        static bool started;
        static Exception stop;
        static string stopTrace;

        public static GnomanEmpire Game
        {
            get { Start(); return GnomanEmpire.Instance; }
        }

        public static Exception Stop
        {
            get { Start(); return stop; }
        }

        public static string StopTrace
        {
            get { Start(); return stopTrace; }
        }

        static void Start()
        {
            if (started)
                return;
            started = true;
            try
            {
                GnomanEmpire.Instance.RunOneFrame();
            }
            catch (Exception e)
            {
                stop = e;
                stopTrace = e.StackTrace;
            }
        }
    }
}

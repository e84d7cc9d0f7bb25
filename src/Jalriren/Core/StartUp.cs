/*
 * Keeps a few public static integer settings and a static App reference, and has a private helper
 * that asks App's Faye proxy to create its client.
 */
using UnityEngine;

namespace Jalriren.Core {
	public class StartUp {

        protected static App app;
        public static int field_id = 83;
        public static int field_x = 7;
        public static int field_y = 8;
        public static int matching_code = 2007;

        static StartUp() {
            if (StartUp.app != null) {
                StartUp.app = App.Instance;
            }
        }

        private static void setUpFaye() {
            App.proxy.fayeProxy.CreateClient();
        }
    }
}

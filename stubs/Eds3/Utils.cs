// Small replacement of the Eds3 networking library: logging switches and the message wrapper that
// the game queues for its main thread.
using System;

namespace com.middlemind.Eds3 {
    public class Utils {
        public static bool LOGGING_ON = true;
        public static bool NETWORKING_ON = true;

        public static void wr(string s) {
            if (LOGGING_ON) {
                Console.WriteLine(s);
            }
        }
    }

    public class MethodMessageWrapper {
        public string name = null;
        public object[] args = null;

        public MethodMessageWrapper(string name, object[] args) {
            this.name = name;
            this.args = args;
        }
    }
}

/*
 * Defines the string action names that tag socket events; KSocket sends the exception,
 * status-changed and package-received ones to its handler.
 */
using UnityEngine;

namespace ValnoVia.Net {
    public class KNetConst
    {
        public const string AC_SOCKET_EXCEPTION = "socket_exception";
        public const string AC_SOCKET_STATUS_CHANGED = "socket_status_changed";
        public const string AC_SOCKET_COMMAND_SENDED = "socket_command_sended";
        public const string AC_SOCKET_PACKAGE_RECEIVED = "socket_package_received";

        //net commander login auth etc
        public const string AC_SOCKET_AUTHED = "socket_auth";
    }
}

/*
 * Connection states ordered from unconfigured to connected, with values running 0 to 3.
 */
using UnityEngine;

public enum GPConnectionState {
    STATE_UNCONFIGURED,
    STATE_DISCONNECTED,
    STATE_CONNECTING,
    STATE_CONNECTED
}

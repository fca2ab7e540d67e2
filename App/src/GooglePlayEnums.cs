/// <summary>
/// Enumerations for game service features: achievements, leaderboards, game requests, logging, app
/// state and activity results, invitations, quests, real-time rooms and messages, turn-based
/// matches, player gender and purchases. Members without explicit values count up from 0 in
/// declaration order. Where values are written out, they are fixed numeric codes, so the numbers
/// must be kept when these enums are edited.
/// </summary>
public enum GPAchievementState {
    STATE_UNLOCKED,
    STATE_REVEALED,
    STATE_HIDDEN
}

public enum GPAchievementType {
    TYPE_STANDARD,
    TYPE_INCREMENTAL
}

public enum GPBoardTimeSpan {
    /// <summary>
    /// Listed highest first, but TODAY is 0 and ALL_TIME is 2, so numeric order is the reverse of
    /// listing order.
    /// </summary>
    ALL_TIME = 2,
    WEEK = 1,
    TODAY = 0
}

public enum GPCollectionType {
    GLOBAL,
    FRIENDS
}

public enum GPGameRequestType {
    /// <summary>
    /// No member has the value 0, so a default GPGameRequestType matches no named member.
    /// </summary>
    TYPE_GIFT = 1,
    TYPE_WISH = 2
}

public enum GPLogLevel {
    VERBOSE,
    INFO,
    WARNING,
    ERROR
}

public enum GP_AppStateStatusCodes {
    /// <summary>
    /// The codes are not contiguous: 8 to 13 and 16 to 1999 have no names.
    /// </summary>
    STATUS_OK = 0,
    STATUS_INTERNAL_ERROR = 1,
    STATUS_CLIENT_RECONNECT_REQUIRED = 2,
    STATUS_NETWORK_ERROR_STALE_DATA = 3,
    STATUS_NETWORK_ERROR_NO_DATA = 4,
    STATUS_NETWORK_ERROR_OPERATION_DEFERRED = 5,
    STATUS_NETWORK_ERROR_OPERATION_FAILED = 6,
    STATUS_DEVELOPER_ERROR = 7,
    STATUS_INTERRUPTED = 14,
    STATUS_TIMEOUT = 15,
    STATUS_WRITE_OUT_OF_DATE_VERSION = 2000,
    STATUS_WRITE_SIZE_EXCEEDED = 2001,
    STATUS_STATE_KEY_NOT_FOUND = 2002,
    STATUS_STATE_KEY_LIMIT_EXCEEDED = 2003
}

public enum GP_GamesActivityResultCodes {
    /// <summary>
    /// RESULT_OK is -1 and RESULT_CANCELED is 0, so a default value reads as cancelled rather than
    /// success.
    /// </summary>
    RESULT_OK = -1,
    RESULT_CANCELED = 0,
    RESULT_FIRST_USER = 1,
    RESULT_RECONNECT_REQUIRED = 10001,
    RESULT_SIGN_IN_FAILED = 10002,
    RESULT_LICENSE_FAILED = 10003,
    RESULT_APP_MISCONFIGURED = 10004,
    RESULT_LEFT_ROOM = 10005,
    RESULT_NETWORK_FAILURE = 10006,
    RESULT_SEND_REQUEST_FAILED = 10007,
    RESULT_INVALID_ROOM = 10008
}

public enum GP_InvitationType {
    INVITATION_TYPE_REAL_TIME,
    INVITATION_TYPE_TURN_BASED
}

public enum GP_QuestSortOrder {
    SORT_ORDER_RECENTLY_UPDATED_FIRST,
    SORT_ORDER_ENDING_SOON_FIRST
}

public enum GP_QuestState {
    /// <summary>
    /// States start at 1, so a default value of 0 names no state.
    /// </summary>
    STATE_UPCOMING = 1,
    STATE_OPEN = 2,
    STATE_ACCEPTED = 3,
    STATE_COMPLETED = 4,
    STATE_EXPIRED = 5,
    STATE_FAILED = 6
}

public enum GP_RTM_MessageType {
    Reliable,
    Unreliable
}

/// <summary>
/// Gives reliable 0 and unreliable 1, the same values as GP_RTM_MessageType under upper-case names.
/// </summary>
public enum GP_RTM_PackageType {
    RELIABLE,
    UNRELIABLE
}

public enum GP_RTM_ParticipantStatus {
    STATUS_NOT_INVITED_YET,
    STATUS_INVITED,
    STATUS_JOINED,
    STATUS_DECLINED,
    STATUS_LEFT,
    STATUS_FINISHED,
    STATUS_UNRESPONSIVE
}

public enum GP_RTM_RoomStatus {
    /// <summary>
    /// ROOM_VARIANT_DEFAULT is -1, below the room statuses that run from 0 to 3.
    /// </summary>
    ROOM_VARIANT_DEFAULT = -1,
    ROOM_STATUS_INVITING = 0,
    ROOM_STATUS_AUTO_MATCHING = 1,
    ROOM_STATUS_CONNECTING = 2,
    ROOM_STATUS_ACTIVE = 3
}

public enum GP_TBM_MatchStatus {
    MATCH_STATUS_AUTO_MATCHING,
    MATCH_STATUS_ACTIVE,
    MATCH_STATUS_COMPLETE,
    MATCH_STATUS_EXPIRED,
    MATCH_STATUS_CANCELED
}

public enum GP_TBM_MatchTurnStatus {
    MATCH_TURN_STATUS_INVITED,
    MATCH_TURN_STATUS_MY_TURN,
    MATCH_TURN_STATUS_THEIR_TURN,
    MATCH_TURN_STATUS_COMPLETE
}

public enum GP_TBM_MatchesSortOrder {
    SORT_ORDER_MOST_RECENT_FIRST,
    SORT_ORDER_SOCIAL_AGGREGATION
}

public enum GoogleGender {
    Unknown,
    Male,
    Female
}

public enum GooglePurchaseState {
    PURCHASED,
    CANCELED,
    REFUNDED
}

/// <summary>
/// Result and option codes for native plugin dialogs, ad banner sizes, in-app purchase resolutions
/// and Instagram posting. GADBannerSize alone starts at 1, so its default value names no size.
/// </summary>
public enum AndroidDialogResult {
    YES,
    NO,
    RATED,
    REMIND,
    DECLINED,
    CLOSED
}

public enum GADBannerSize {
    BANNER = 1,
    SMART_BANNER = 2,
    FULL_BANNER = 3,
    LEADERBOARD = 4,
    MEDIUM_RECTANGLE = 5
}

public enum GADInAppResolution {
    RESOLUTION_SUCCESS,
    RESOLUTION_FAILURE,
    RESOLUTION_INVALID_PRODUCT,
    RESOLUTION_CANCELLED
}

public enum InstagramPostResult {
    RESULT_OK,
    NO_APPLICATION_INSTALLED,
    USER_CANCELLED,
    SYSTEM_VERSION_ERROR,
    INTERNAL_EXCEPTION
}

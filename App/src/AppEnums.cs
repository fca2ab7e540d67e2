/// <summary>
/// Enumerations for app screens, bar and order states, input kinds, list and screen layout, setting
/// types, table operations, toasts and the view lifecycle. Several of these types add alias members
/// that share a value with another member, so the two names compare equal.
/// </summary>
public enum BarInputMode {
    None,
    Touch,
    Mouse,
    EachItem,
    /// <summary>
    /// NULL and Keyboard both equal None (0), so a Keyboard value cannot be told apart from None or
    /// NULL.
    /// </summary>
    NULL = None,
    Keyboard = None
}

public enum BarState {
    New,
    Processed,
    Served,
    Cancelled,
    None,
    Hidden,
    Finished,
    UnKnown
}

public enum GUIState {
    UnInit,
    Inited,
    ShopLogin,
    ViewA,
    ViewAPinPad,
    ViewT,
    ViewM,
    ViewGrT,
    ViewGrM,
    ViewGrP,
    ViewOrder,
    ViewOrderSum,
    ViewCheckOut,
    EditorItem,
    EditorOrder,
    Prompt,
    ViewFODates,
    ViewFO,
    ViewFOSum,
    ViewMenuItemDetail,
    ViewSettings,
    TableOpChossing,
    TableOpSplitting,
    ViewBar,
    ShopLogOut,
    PromptUpdate,
    GuideQuestions,
    Weighting
}

public enum InputType {
    Quan,
    QuanOnTotal,
    Note,
    AppliedFee,
    Search,
    LoginName,
    LoginPass,
    CheckOutCash
}

public enum ListDirection {
    TopToBottom,
    BottomToTop
}

public enum OrderState {
    NA,
    Green,
    Red,
    Gray,
    Orange,
    Yellow
}

public enum ScreenPosition {
    UpperLeft,
    UpperMiddle,
    UpperRight,
    Left,
    Middle,
    Right,
    LowerLeft,
    LowerMiddle,
    LowerRight
}

public enum SettingValueType {
    sBool,
    sInt,
    sFloat,
    sList,
    /// <summary>
    /// Binary is an alias of sBool; both are 0.
    /// </summary>
    Binary = sBool
}

public enum Stt {
    Float,
    Dock,
    SumFloat,
    SumDock,
    Mini,
    Custom
}

public enum TableOpState {
    HidingChoseOp,
    Hidden,
    OpeningChoseOp,
    ChosingOp,
    OpeningSplit,
    SplittingA,
    SplittingB,
    HidingSplit
}

public enum ToastType {
    Normal,
    KeepOn,
    Overide,
    /// <summary>
    /// Common shares Normal's value of 0.
    /// </summary>
    Common = Normal
}

public enum ViewState {
    UnInitialized,
    Initialized,
    Showing,
    Hiding,
    Shown,
    Hidden,
    /// <summary>
    /// Uninitialized differs from UnInitialized only in case and has the same value, 0.
    /// </summary>
    Uninitialized = UnInitialized
}

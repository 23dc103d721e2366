/// <summary>
/// Outcome of a check; NotValidated is zero, so an unset value reads as not yet checked.
/// </summary>
public enum CheckResult {
    NotValidated,
    Valid,
    Invalid,
    Error
}

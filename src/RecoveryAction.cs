///<summary>
/// Действие после ошибки
///</summary>
internal enum RecoveryAction
{
    ///<summary>
    /// Повтор операции
    ///</summary>
    Retry,
    ///<summary>
    /// Открытие приложения
    ///</summary>
    OpenApp,
    ///<summary>
    /// Закрытие приложения
    ///</summary>
    CloseApp,
    ///<summary>
    /// Загрузка резервной копии
    ///</summary>
    LoadBackup
}

using System.Threading.Tasks;

/// <summary>
///     Хранилище состояния
/// </summary>
internal interface IStateStore
{
    /// <summary>
    ///     Сохранить отложенную фразу
    /// </summary>
    void Save(PendingPhrase phrase);
    /// <summary>
    ///     Загрузить отложенную фразу
    /// </summary>
    Task<PendingPhrase> LoadAsync();
    /// <summary>
    ///     Сбросить сохраненные данные
    /// </summary>
    void Reset();
}

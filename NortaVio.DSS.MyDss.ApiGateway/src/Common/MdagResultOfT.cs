using System.Net.Http;

namespace NortaVio.DSS.MyDss.ApiGateway.Common
{
    /// <summary>
    /// Объект передачи от подсистемы до прокси-сервера
    /// </summary>
    public class MdagResult<T> : MdagResult
    {
        /// <summary>
        /// Значение
        /// </summary>
        public T Value { get; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="value">Значение</param>
        public MdagResult(T value) : base(true)
        {
            // Success result: base(true) marks it successful, and only this constructor sets
            // Value; an error result leaves Value at default(T).
            this.Value = value;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="errorCode">Код ошибки</param>
        /// <param name="errorDescription">Описание ошибки</param>
        public MdagResult(MdagErrorCodes errorCode, string errorDescription) : base(errorCode, errorDescription)
        {
        }
    }
}

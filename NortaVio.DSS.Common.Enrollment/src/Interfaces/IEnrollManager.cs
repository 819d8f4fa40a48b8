using NortaVio.DSS.Common.Enrollment.Enums;

namespace NortaVio.DSS.Common.Enrollment.Interfaces
{
    /// <summary>
    /// Интерфейс лога событий модуля УЦ
    /// </summary>
    public interface IEnrollManagerEventLog
    {
        /// <summary>
        /// action records which manager step was running when ex was thrown.
        /// </summary>
        void ErrorException(EnrollManagerActionsEnum action, string message, System.Exception ex);

        /// <summary>
        /// Reports a module, by description id, as loaded.
        /// </summary>
        void EnrollLoadedEvent(int id);
    }

    /// <summary>
    /// Интерфейс лога обработки модуля УЦ
    /// </summary>
    public interface IEnrollManagerTraceLog
    {
        /// <summary>
        /// Запись начала операции
        /// </summary>
        void EnrollManagerConstructorStartTraceMessage();

        /// <summary>
        /// Запись текущей операции
        /// </summary>
        /// <param name="info">текст сообщения</param>
        /// <param name="infoParams">параметры сообщения</param>
        void EnrollManagerConstructorInfoTraceMessage(string info, params object[] infoParams);

        /// <summary>
        /// Запись успешного/неуспешного окончания операции 
        /// </summary>
        /// <param name="result">признак успеха</param>
        void EnrollManagerConstructorEndTraceMessage(bool result);


        /// <summary>
        /// Запись начала операции
        /// </summary>
        void EnrollManagerGetEnrollLoadInfoStartTraceMessage();

        /// <summary>
        /// Запись успешного/неуспешного окончания операции
        /// </summary>
        /// <param name="result">признак успеха</param>
        void EnrollManagerGetEnrollLoadInfoEndTraceMessage(bool result);


        /// <summary>
        /// Запись начала получения объекта обращения к ЦР
        /// </summary>
        void EnrollManagerGetEnrollmentObjectStartTraceMessage(int id);

        /// <summary>
        /// Запись успешного/неуспешного окончания операции
        /// </summary>
        /// <param name="result">признак успеха</param>
        void EnrollManagerGetEnrollmentObjectEndTraceMessage(bool result);

        /// <summary>
        /// Запись начала обновления объекта обращения к ЦР
        /// </summary>
        void EnrollManagerUpdateEnrollmentObjectStartTraceMessage(int id);

        /// <summary>
        /// Запись успешного/неуспешного окончания операции
        /// </summary>
        /// <param name="result">признак успеха</param>
        void EnrollManagerUpdateEnrollmentObjectEndTraceMessage(bool result);
    }
}

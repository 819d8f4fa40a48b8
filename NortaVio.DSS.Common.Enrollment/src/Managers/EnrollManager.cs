using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NortaVio.DSS.Common.Enrollment.Data;
using NortaVio.DSS.Common.Enrollment.Enums;
using NortaVio.DSS.Common.Enrollment.Interfaces;
using NortaVio.DSS.Common.Service;
using NortaVio.DSS.Common.Utils;
using NortaVio.DSS.SignatureServer.Managers.DSSEnroll;

namespace NortaVio.DSS.Common.Enrollment.Managers
{
    /// <summary>
    /// Менеджер задействованных модулей ЦР
    /// </summary>
    public class EnrollManager
    {
        /// <summary>
        /// Событийный лог системы
        /// </summary>
        private static IEnrollManagerEventLog eventLog;

        /// <summary>
        /// Лог выполнения системы
        /// </summary>
        private static IEnrollManagerTraceLog traceLog;

        /// <summary>
        /// Null until InitializeEnrolls runs. While null, register, remove, enable and modify calls
        /// are allowed and lookups throw. Once set, it is never reset here, so data changes are
        /// refused from then on.
        /// </summary>
        private List<EnrollWithState> enrollCollection;																				// Список созданных модулей УЦ
        /// <summary>
        /// Write lock for every change to the collection or the stored descriptions, read lock for
        /// lookups. It is non-recursive by default, so a method holding it must not call another
        /// method that takes it.
        /// </summary>
        private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();                              // Блокировка для синхронизации операций
        private readonly DssEnrollFactory enrollFactory = null;
        private bool disposed = false;																				            // Объект уже пометен к удалению
        private readonly EnrollDataManager enrollDataManager = null;                                               
        /// <summary>
        /// Set once by StartMonitoring. A second start throws even if this thread has already
        /// ended.
        /// </summary>
        private Thread controlThread = null;				                                                    // Запущенный управляющий поток
        /// <summary>
        /// True until StartMonitoring clears it. The monitor loop exits as soon as it reads true.
        /// </summary>
        private bool stopMonitoring = true;

        /// <summary>
        /// Защищенный конструктор для создания шаблонного объекта для тестовых целей
        /// </summary>
        protected EnrollManager()
        {
        }

        /// <summary>
        /// Открытый конструктор. Создание модулей УЦ
        /// </summary>
        public EnrollManager(IDssAuthorityStore authorityStore, IEnrollManagerTraceLog traceLog, IEnrollManagerEventLog eventLog)
        {
            // authorityStore is checked first, so a null store is reported even when the logs are
            // null too.
            if(authorityStore == null)
                throw new ArgumentNullException(nameof(authorityStore));
            // The logs are static, so every instance shares them and the most recently constructed
            // manager's logs replace earlier ones.
            EnrollManager.eventLog = eventLog ?? throw new ArgumentNullException(nameof(eventLog));
            EnrollManager.traceLog = traceLog ?? throw new ArgumentNullException(nameof(traceLog));

            enrollDataManager = new EnrollDataManager(authorityStore);
            // The factory is given EnrollResolver, which maps a module's assembly name to an
            // assembly already loaded in the domain.
            enrollFactory = new DssEnrollFactory(EnrollResolver);
        }

        #region Управление данными модуля УЦ
        public IReadOnlyList<EnrollTypeDescription> EnrollTypes => enrollDataManager.EnrollTypes;
        public IReadOnlyList<EnrollDescription> EnrollDescriptions => enrollDataManager.EnrollDescriptions;
        public EnrollDescription this[int id] => enrollDataManager[id];

        /// <summary>
        /// Добавить описание УЦ в систему
        /// </summary>
        /// <param name="settings">параметры УЦ с описанием в формате EnrollParam - значение</param>
        /// <param name="typeDescription">описатель модуля УЦ из доступных</param>
        public EnrollDescription RegisterEnroll(IDictionary<EnrollParam, string> settings, EnrollTypeDescription typeDescription)
        {
            // Like the other data operations, registration is only allowed before
            // InitializeEnrolls has built the collection.
            rwLock.EnterWriteLock();
            try
            {
                if (enrollCollection != null)
                    throw new InvalidOperationException(Resources.ErrMsgDataOpersNotAllowedWhileEnrollsInitialized);

                using (DSSTransactionManager transaction = new DSSTransactionManager())
                {
                    enrollDataManager.Attach(transaction);
                    EnrollDescription result = 
                        enrollDataManager.Create(settings, typeDescription);
                    // Reached only if Create returns. An exception from Create skips this line, so
                    // the using block disposes the transaction with EnableRollback unchanged.
                    transaction.EnableRollback = false;

                    return result;
                }
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Удалить УЦ из системы
        /// </summary>
        /// <param name="id">идентификатор УЦ в таблице</param>
        public void RemoveEnroll(int id, Func<int, bool> relatedDataValidator = null)
        {
            rwLock.EnterWriteLock();
            try
            {
                if (enrollCollection != null)
                    throw new InvalidOperationException(Resources.ErrMsgDataOpersNotAllowedWhileEnrollsInitialized);

                try
                {
                    // relatedDataValidator is passed through unchanged and may be null. Any
                    // failure is rewrapped with the id, so callers see only
                    // InvalidOperationException.
                    enrollDataManager.Delete(id, relatedDataValidator);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException(
                        String.Format(Resources.ErrMsgEnrollDataDeleteFail, id), ex);
                }
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Изменить состояние УЦ
        /// </summary>
        /// <param name="enrollId">идентификатор УЦ в таблице</param>
        /// <param name="state">состояние true - включен, false - выключен</param>
        public void SetEnrollState(int enrollId, bool state)
        {
            // TestEnroll takes the write lock itself, so it has to run before this method enters
            // the lock. Otherwise the non-recursive lock throws LockRecursionException. Disabling
            // a module skips the test.
            if (state)
                TestEnroll(enrollId);                                                                   // Включение модуля УЦ - протестировать инициализацию без ошибок

            rwLock.EnterWriteLock();
            try
            {
                if (enrollCollection != null)
                    throw new InvalidOperationException(Resources.ErrMsgDataOpersNotAllowedWhileEnrollsInitialized);

                enrollDataManager.SetState(enrollId, state);
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Настроить УЦ
        /// </summary>
        /// <param name="enrollId">идентификатор УЦ в таблице</param>
        /// <param name="settings">новые параметры УЦ</param>
        public void ModifyEnrollSettings(int enrollId, IReadOnlyDictionary<EnrollParam, string> settings)
        {
            rwLock.EnterWriteLock();
            try
            {
                if (enrollCollection != null)
                    throw new InvalidOperationException(Resources.ErrMsgDataOpersNotAllowedWhileEnrollsInitialized);

                enrollDataManager.SetSettings(enrollId, settings);
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }
        #endregion

        #region Рабочие методы
        /// <summary>
        /// Создание списка задействованных модулей УЦ в работе
        /// </summary>
        public bool InitializeEnrolls()
        {
            rwLock.EnterWriteLock();
            try
            {
                if (enrollCollection != null)
                    throw new InvalidOperationException("Коллекция модулей УЦ уже инициализирована");

                // The collection is assigned before the loop. A module that fails to load is left
                // out or marked OutOfOrder, so the loop always completes.
                enrollCollection = new List<EnrollWithState>();

                foreach (EnrollDescription enrollDesc in EnrollDescriptions)                                        // Обработка всех описаний из БД
                {
                    IDssEnroll enrollObj = null;

                    // A disabled module is kept only as a StatusCheck entry, and only when its
                    // stored ValidationMode is present and is not the text of
                    // CertificateValidationMode.Disabled. Any other disabled module is left out,
                    // so lookups by its id report "not found".
                    if (!enrollDesc.IsEnabled)                                                                      // Провайдер выключен, отражаем это значение в списке
                    {
                        if (enrollDesc.Settings.ContainsKey(EnrollParam.ValidationMode)
                            && enrollDesc.Settings[EnrollParam.ValidationMode] != CertificateValidationMode.Disabled.ToString())
                        {
                            // A disabled module that fails to load is left out, not turned into
                            // OutOfOrder, so the monitor never makes it Active.
                            try
                            {
                                enrollObj = enrollFactory.CreateFromDescription(enrollDesc);
                                enrollObj.Initialize(enrollDesc);
                                enrollCollection.Add(new EnrollWithState(enrollObj, EnrollObjectState.StatusCheck));
                            }
                            catch (Exception)
                            {
                            }
                        }

                        continue;
                    }

                    try
                    {                                                                                               // Провайдер включен, давайте попробуем создать объект внутренних вызовов и загрузить его                                                                             
                        enrollObj = enrollFactory.CreateFromDescription(enrollDesc);
                        enrollObj.Initialize(enrollDesc);
                        enrollCollection.Add(new EnrollWithState(enrollObj, EnrollObjectState.Active));
                    }
                    catch (Exception)
                    {                                                                                               // В случае исключительной ситуации при загрузке - записываем OutOfOrder
                        // enrollObj is still null if the factory threw; such a module is left out,
                        // and one whose Initialize threw is kept for the monitor to retry.
                        if (enrollObj != null)
                            enrollCollection.Add(new EnrollWithState(enrollObj, EnrollObjectState.OutOfOrder));
                    }
                }
            }
            finally
            {
                rwLock.ExitWriteLock();
            }

            // Always true. Failures surface as exceptions or as OutOfOrder entries.
            return true;
        }

        /// <summary>
        /// Создать объект обращения к серверу УЦ
        /// </summary>
        /// <param name="enrollId">идентификатор модуля УЦ в таблице описаний</param>
        /// <returns>объект обращения к УЦ</returns>
        public virtual IDssEnroll GetEnrollmentObject(int enrollId)
        {
            rwLock.EnterReadLock();
            try
            {
                if (enrollCollection == null)
                    throw new InvalidOperationException(Resources.ErrMsgEnrollObjectsNotInitialized);

                // Takes the first entry whose description id matches. Only Active entries are
                // returned, and StatusCheck and OutOfOrder both throw.
                EnrollWithState candidate = enrollCollection.FirstOrDefault(x => x.EnrollObject.Description.Id == enrollId);

                if (candidate == null)
                    throw new InvalidDataException(String.Format(Resources.ErrMsgEnrollNotFoundById, enrollId));
                else if (candidate.State == EnrollObjectState.Active)
                    return candidate.EnrollObject;

                throw new InvalidDataException(String.Format(Resources.ErrMsgEnrollFoundByIdButIsOutOfOrder, enrollId));
            }
            finally
            {
                rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Создать объект обращения к серверу УЦ
        /// </summary>
        /// <param name="enrollId">идентификатор модуля УЦ в таблице описаний</param>
        /// <returns>объект обращения к УЦ</returns>
        public virtual IDssEnroll GetEnrollmentObjectForOnlineStatus(int enrollId)
        {
            rwLock.EnterReadLock();
            try
            {
                if (enrollCollection == null)
                    throw new InvalidOperationException(Resources.ErrMsgEnrollObjectsNotInitialized);

                EnrollWithState candidate = enrollCollection.FirstOrDefault(x => x.EnrollObject.Description.Id == enrollId);

                if (candidate == null)
                    throw new InvalidDataException(String.Format(Resources.ErrMsgEnrollNotFoundById, enrollId));
                else if (candidate.State == EnrollObjectState.Active)
                    return candidate.EnrollObject;
                else if (candidate.State == EnrollObjectState.StatusCheck && candidate.EnrollObject.ValidationMode != CertificateValidationMode.Disabled)
                    return candidate.EnrollObject;

                throw new InvalidDataException(String.Format(Resources.ErrMsgEnrollFoundByIdButIsOutOfOrder, enrollId));
            }
            finally
            {
                rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The order of checks matters. A read-only admin always gets ADMIN_READONLY; with
        /// allowUserMode false every other caller gets ADMIN_FULL. This method never returns
        /// USER_REGISTERED_SUBMITONLY.
        /// </summary>
        public static EnrollWorkFlowMode GetEnrollMode(bool isAdmin, bool readonlyMode, bool allowUserMode, bool hasCertificate)
        {
            if (isAdmin && readonlyMode)
                return EnrollWorkFlowMode.ADMIN_READONLY;

            if (allowUserMode == false)
                return EnrollWorkFlowMode.ADMIN_FULL;

            if (isAdmin)
                return EnrollWorkFlowMode.ADMIN_FULL;

            if (!hasCertificate)
                return EnrollWorkFlowMode.USER_UNREGISTERED;

            return EnrollWorkFlowMode.USER_REGISTERED;
        }

        /// <summary>
        /// Выполняет попытку создать объект обращения к серверу УЦ и получить его политику
        /// </summary>
        /// <param name="enrollId">идентификатор модуля УЦ в таблице описаний</param>
        /// <returns>объект обращения к УЦ</returns>
        public IDssEnroll TestEnroll(int enrollId)
        {
            rwLock.EnterWriteLock();
            try
            {
                // Only allowed before initialization. The created object is returned to the caller
                // and is not added to the collection.
                if (enrollCollection != null)
                    throw new InvalidOperationException("Проверка доступности модуля УЦ невозможна при инициализированной коллекции модулей УЦ");

                EnrollDescription description = EnrollDescriptions.FirstOrDefault(x => x.Id == enrollId);
                if (description == null)
                    throw new ArgumentException(String.Format("Модуль УЦ с идентификатором {0} не найден.", enrollId));

                IDssEnroll enroll = enrollFactory.CreateFromDescription(description);
                enroll.Initialize(description);
                // GetPolicy is called twice and both results are cast to DSSCAPolicy. A module
                // returning any other DSSRestCAPolicy type throws InvalidCastException here.
                description.ApplyCaProperties(((DSSCAPolicy)enroll.GetPolicy()).NamePolicy, ((DSSCAPolicy)enroll.GetPolicy()).EKUTemplates);
                return enroll;
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Получить политики настроенных модулей УЦ с указанными динамическими параметрами
        /// </summary>
        /// <param name="dynamicParameters">динамические параметры, которые будут переопределены для описаний УЦ</param>
        /// <returns>список политик</returns>
        public IList<DSSRestCAPolicy> GetPolicy(IDictionary<EnrollParam, string> dynamicParameters)
        {
            // The query is deferred and runs when the foreach starts. StatusCheck entries are
            // filtered out, and the rest are sorted by their Order setting, highest first. A
            // missing Order counts as 0, and a non-numeric value throws FormatException. For
            // example, orders "5", none and "2" give 5, 2, 0. Ties keep their collection order.
            // The read lock keeps the monitor's probes out until the policies are collected.
            rwLock.EnterReadLock();
            try
            {
                if (enrollCollection == null)
                    throw new InvalidOperationException(Resources.ErrMsgEnrollObjectsNotInitialized);

                IOrderedEnumerable<EnrollWithState> orderedData =
                    enrollCollection
                    .Where(e => e.State != EnrollObjectState.StatusCheck)
                    .OrderByDescending(e =>
                {
                    return e.EnrollObject.Description.Settings.TryGetValue(EnrollParam.Order, out string val)
                        ? Int32.Parse(val)
                        : 0;
                });

                List<DSSRestCAPolicy> policyList = new List<DSSRestCAPolicy>();
                foreach (EnrollWithState provider in orderedData)
                {
                    switch (provider.State)
                    {
                        case EnrollObjectState.Active:
                            try
                            {
                                // Переконфигурируем провайдер с новыми динамическими параметрами
                                var reconfiguredProvider = provider.EnrollObject.Reconfigure(dynamicParameters);

                                // Фиксируем полученную политику
                                policyList.Add(reconfiguredProvider.GetPolicy());
                            }
                            catch // Если наступила ошибка при перенастройке - сделаем вывод, что это серьезная проблема с конфигурацией. Отключим УЦ на будущее.
                            {
                                // The module stays OutOfOrder and is skipped by later calls until the
                                // monitor's re-initialization succeeds.
                                provider.State = EnrollObjectState.OutOfOrder;                                 
                            }
                            break;

                        case EnrollObjectState.OutOfOrder:                                                      // Политики для неисправных модулей и не того типа мы не подготавливаем
                        case EnrollObjectState.StatusCheck:
                            break;
                        default:
                            // Reached only for a state value outside the enum, such as the default 0.
                            throw new InvalidDataException("Неопознанный тип модуля УЦ");
                    }
                }

                return policyList;
            }
            finally
            {
                rwLock.ExitReadLock();
            }
        }
        #endregion

        #region Мониторинг целостности и доступности модулей УЦ - запуск отдельным потоком в режиме background
        /// <summary>
        /// Цикл монитринга подсистемы модулей УЦ
        /// </summary>
        private void MonitorServiceContext(object timeout)
        {
            // The timeout is in seconds. For example, 30 gives 30000 ms of sleep and a 15000 ms
            // wait for the lock.
            int to = ((int)timeout) * 1000;                                                                 // Таймаут в секундах задан при вызове

            while (true)
            {
                if (stopMonitoring)
                    return;

                // If the lock is not obtained within half the period, the loop retries straight
                // away without sleeping.
                if (!rwLock.TryEnterWriteLock(to / 2))                                                      // Cъесть сколько нужно секунд, но дать коллекции привести состояние в порядок
                    continue;

                try
                {
                    foreach (EnrollWithState enroll in enrollCollection)
                    {
                        // StatusCheck entries are never probed, so they never become Active here.
                        if (enroll.State == EnrollObjectState.StatusCheck)
                            continue;                                                                       // Это неактивный стабовый объект

                        // The probe initializes a clone. A clone that initializes replaces the stored
                        // object and the entry becomes Active, and an Active one that fails becomes
                        // OutOfOrder.
                        try                                                                                 // Попробуем "воскресить" недоступные ЦР, если они станут снова доступны изменим им состояние в коллекции
                        {
                            // Клонируем старый объект
                            IDssEnroll clone = enroll.EnrollObject.Clone();

                            // Переинициализируем клон
                            clone.Initialize(clone.Description);

                            // Заменим объект и поменяем состояние
                            enroll.SetEnrollObject(clone);
                        }
                        catch
                        {
                            enroll.State = EnrollObjectState.OutOfOrder;
                            continue;
                        }
                    }
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }

                // The sleep happens after the lock is released, so lookups are not blocked between
                // probes.
                Thread.Sleep(to);
            }
        }

        /// <summary>
        /// Безусловный запуск потока мониторинга действия объектов из коллекции в тайм-аут
        /// </summary>
        public void StartMonitoring(int timeout)
        {
            // Zero turns monitoring off, and no thread is created.
            if (timeout == 0)
                return;                                                     // Мониторинг не нужен

            if (controlThread != null)
                throw new InvalidOperationException(Resources.ErrMsgEnrollMonitoringAlreadyStarted);

            // Monitoring needs the collection, so InitializeEnrolls must have run first.
            if (enrollCollection == null)
                throw new InvalidOperationException(Resources.ErrMsgEnrollMonitoringFailEnrollObjNotInitialized);

            stopMonitoring = false;
            // A background thread, so it does not keep the process alive at shutdown.
            controlThread = new Thread(MonitorServiceContext)
            {
                IsBackground = true
            };
            controlThread.Start(timeout);
        }
        #endregion Мониторинг...

        #region Загрузка и тестирование модулей УЦ. Вспомогательные классы
        /// <summary>
        /// Matches only on the simple name, case-insensitively, and ignores version, culture and
        /// key. The first loaded assembly with that name wins. Null means nothing matched.
        /// </summary>
        protected Assembly EnrollResolver(AssemblyName assemblyName)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (Assembly assembly in assemblies)
            {
                AssemblyName assemblyNameCandidate = new AssemblyName(assembly.FullName);
                if (assemblyNameCandidate.Name.Equals(assemblyName.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Модуль УЦ и его состояние в коллекции
        /// </summary>
        private class EnrollWithState
        {
            private IDssEnroll enrollObject;

            public EnrollWithState(IDssEnroll provider, EnrollObjectState state)
            {
                enrollObject = provider;
                State = state;
            }

            public IDssEnroll EnrollObject => enrollObject;

            public EnrollObjectState State { get; set; }

            public void SetEnrollObject(IDssEnroll enrollObj)
            {
                // Swaps the object atomically and marks the entry Active in a single call.
                Interlocked.Exchange(ref enrollObject, enrollObj);
                State = EnrollObjectState.Active;
            }
        }
        #endregion Загрузка и тестирование модулей УЦ. Вспомогательные классы
    }
}

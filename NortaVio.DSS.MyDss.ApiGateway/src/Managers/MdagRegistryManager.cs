using System;
using NortaVio.DSS.Common.Utils.RegistryManagers;
using NortaVio.DSS.Common.Utils.RegistryManagers.Exceptions;
using NortaVio.DSS.MyDss.ApiGateway.Properties;


namespace NortaVio.DSS.MyDss.ApiGateway.Managers
{
    /// <summary>
    /// Менеджер для работы с реестром.
    /// </summary>
    public class MdagRegistryManager : PlainRegistryManager
    {
        public override DssApplicationType ApplicationType
        {
            get
            {
                return DssApplicationType.MyDssApiGateway;
            }
            // The setter only guards the value: setting the fixed type does nothing, and any other
            // type throws.
            set
            {
                // игнорируем при фиксированном типе
                if (value != DssApplicationType.MyDssApiGateway)
                    throw new RegistryManagerInvalidDataException(string.Format(Resources.ErrMsgInvalidDssApplicationType, DssApplicationType.MyDssApiGateway, value));
            }
        }

        /// <summary>
        /// Валидация регистровых данных.
        /// </summary>
        /// <param name="validateOnlyValues">
        /// Проверять только данные или данные вместе со значениями (что должны быть установлены свойства в проверяемом объекте).
        /// </param>
        public override void Validate(bool validateOnlyValues)
        {
            // When validateOnlyValues is true, a missing Configuration and LastModifyDate are
            // allowed; Version is checked in both modes.
            if (String.IsNullOrEmpty(this.Configuration) && !validateOnlyValues)
            {
                throw new RegistryManagerInvalidDataException(Resources.ErrMsgRegMgrConfigurationNotSet);
            }

            if (this.Version < 0)
            {
                throw new RegistryManagerInvalidDataException(string.Format(Resources.ErrMsgRegMgrCfgVersionLessZero, this.Version));
            }

            if (String.IsNullOrEmpty(this.LastModifyDate) && !validateOnlyValues)
            {
                throw new RegistryManagerInvalidDataException(string.Format(Resources.ErrMsgRegMgrInvalidCfgLastModifyDate, this.LastModifyDate));
            }
        } // public override void Validate()
    }
}

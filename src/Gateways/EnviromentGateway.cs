using System;

namespace QuaneRen.MP2003.Documents.Gateways
{
    /// <summary>
    /// Reads settings: MDSCFG (synchronisation) and MDSDOCMANAGERCFG (document manager), each a
    /// name/value table.
    /// </summary>
    internal class EnviromentGateway
    {
        private readonly DataProvider provider;

        public EnviromentGateway(DataProvider provider)
        {
            if (provider == null) throw new ArgumentNullException("provider");
            this.provider = provider;
        }

        /// <summary>
        /// The MDSCFG value (text) of the setting: null when the setting is absent, DBNull when
        /// its value is null.
        /// </summary>
        public object GetMDSParameter(string paramName)
        {
            return provider.Scalar("SELECT PARAMVALUE FROM MDSCFG WHERE PARAMNAME = $1", paramName);
        }

        /// <summary>
        /// The MDSDOCMANAGERCFG value (text) of the setting: null when the setting is absent,
        /// DBNull when its value is null.
        /// </summary>
        public object GetMDSDocManagerParameter(string paramName)
        {
            return provider.Scalar("SELECT PARAMVALUE FROM MDSDOCMANAGERCFG WHERE PARAMNAME = $1", paramName);
        }
    }
}

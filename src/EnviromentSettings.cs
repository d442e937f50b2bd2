/*
 * Reads environment settings once, when the object is built for a session: the constructor calls
 * LoadSettings, which fills the currency name, the SArea list, the system number and the
 * document-number prefix options. Each loader builds its own EnviromentGateway over the session's
 * data provider, reads one parameter and falls back to a default when that parameter is null,
 * DBNull or blank. The properties only return these cached fields, so later changes to the stored
 * parameters are not seen by an existing instance.
 */
namespace QuaneRen.MP2003.Documents.Domain {
	using System;
	using System.Collections.Generic;

	using QuaneRen.Globals;
	using QuaneRen.MP2003.Globals;
	using QuaneRen.MP2003.Documents.Services;
	using QuaneRen.MP2003.Documents.Gateways;

	public sealed class EnviromentSettings: SessionContextObject {
		private int systemID;
		private bool overrideDocNumPrefix = false;
		private string currencyName = "";
		private SArea[] sareaList = new SArea[0];
		private string docNumPrefix = "";

		/// <summary>
		/// Loading runs inside the constructor, so an exception from any loader stops construction.
		/// </summary>
		internal EnviromentSettings(Session session): base(session) {
			LoadSettings();
		}

		private static readonly string DefaultCurrencyName = "грн";
		private static readonly int DefaultDocNumMaxLength = 10;

		/// <summary>
		/// Always the fixed default; this limit is not read from the stored parameters.
		/// </summary>
		public int DocNumMaxLength {
			get { return DefaultDocNumMaxLength; }
		}

		public string CurrencyName {
			get { return currencyName; }
		}

		public int SystemID {
			get { return systemID; }
		}

		public string MachineName {
			get { return System.Environment.MachineName; }
		}

		public SArea[] SAreaList {
			get { return sareaList; }
		}

		/// <summary>
		/// LoadSAreaList returns the zero SArea on its own when the parameter is missing, blank or
		/// lists 0, so those cases make this true.
		/// </summary>
		public bool SupportAllSArea {
			get {
				foreach ( SArea sarea in sareaList )
					if ( sarea.IsZeroSArea )
						return true;

				return false;
			}
		}

		public bool OverrideDocNumPrefix {
			get { return overrideDocNumPrefix; }
		}

		public string DocNumPrefix {
			get { return docNumPrefix; }
		}

		private void LoadSettings() {
			currencyName = LoadCurrencyName( Session );
			sareaList = LoadSAreaList( Session );
			systemID = LoadSystemID( Session );
			overrideDocNumPrefix = LoadOverrideDocNumPrefix( Session );
			docNumPrefix = LoadDocNumPrefix( Session );
		}

		/// <summary>
		/// The value is a delimited list of IDs; for example, " 3, ,7" with a comma delimiter gives
		/// IDs 3 and 7, since blank items are skipped. An ID whose LoadAlive throws
		/// NotFoundException is logged and dropped, so the result can be empty. A non-numeric item
		/// makes Convert.ToInt32 throw, and that exception is not caught here.
		/// </summary>
		internal static SArea[] LoadSAreaList( Session session ) {
			if ( session == null )
				throw new ArgumentNullException( CultureStrings.SessionIsNull );

			EnviromentGateway enviroment = new EnviromentGateway( session.DataProvider );
			object sareaVal = enviroment.GetMDSParameter( SyncConst.MDSCfg.SAreaKey );

			if ( sareaVal == null || sareaVal is DBNull )
				return new SArea[] { SArea.ZeroSArea };

			string sareaStr = sareaVal.ToString().Trim();

			if ( sareaStr.Length == 0 )
				return new SArea[] { SArea.ZeroSArea };

			List<SArea> sareaList = new List<SArea>();
			string[] sareaStrArray = sareaStr.Split( DBConst.SAreaDelimiter );

			foreach ( string item in sareaStrArray )
				if ( item.Trim().Length != 0 ) {
					int sareaID = Convert.ToInt32( item );

					// A 0 anywhere returns the zero SArea alone and discards any areas already
					// loaded.
					if ( sareaID == 0 )
						return new SArea[] { SArea.ZeroSArea };

					try {
						sareaList.Add( SArea.LoadAlive( sareaID, session ) );
					}
					catch ( NotFoundException e ) {
						Log.Write( e );
					}
				}

			return sareaList.ToArray();
		}

		private static int LoadSystemID( Session session ) {
			if ( session == null )
				throw new ArgumentNullException( CultureStrings.SessionIsNull );

			EnviromentGateway enviroment = new EnviromentGateway( session.DataProvider );
			object value = enviroment.GetMDSParameter( SyncConst.MDSCfg.SystemIDKey );
			// A missing system number, or one stored as null, becomes 0.
			return value is DBNull ? 0 : Convert.ToInt32( value );
		}

		private static bool LoadOverrideDocNumPrefix( Session session ) {
			if ( session == null )
				throw new ArgumentNullException( CultureStrings.SessionIsNull );

			EnviromentGateway enviroment = new EnviromentGateway( session.DataProvider );
			object value = enviroment.GetMDSDocManagerParameter( SyncConst.MDSDocManagerCfg.UseMDSDocPrefix );

			// Any nonzero integer turns the override on; a value that is not numeric makes
			// Convert.ToInt32 throw.
			if ( value is DBNull || value == null || Convert.ToInt32( value ) == 0 )
				return false;

			return true;
		}

		private static string LoadDocNumPrefix( Session session ) {
			if ( session == null )
				throw new ArgumentNullException( CultureStrings.SessionIsNull );

			EnviromentGateway enviroment = new EnviromentGateway( session.DataProvider );
			object value = enviroment.GetMDSDocManagerParameter( SyncConst.MDSDocManagerCfg.MDSDocPrefix );

			if ( value is DBNull || value == null )
				return "";

			// The value is returned untrimmed, unlike the currency name, and a value that is not a
			// string makes the cast throw.
			return (string)value;
		}

		private static string LoadCurrencyName( Session session ) {
			if ( session == null )
				throw new ArgumentNullException( CultureStrings.SessionIsNull );

			EnviromentGateway enviroment = new EnviromentGateway( session.DataProvider );
			object value = enviroment.GetMDSDocManagerParameter( SyncConst.MDSDocManagerCfg.CurrencyName );

			if ( value is DBNull || value == null )
				return DefaultCurrencyName;

			// Whitespace-only names also fall back to the default.
			string str = ((string)value).Trim();

			if ( str.Length == 0 )
				return DefaultCurrencyName;

			return str;
		}
	}
}

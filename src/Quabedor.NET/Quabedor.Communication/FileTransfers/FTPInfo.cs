/*
 * Holds FTP connection settings: host, user, password and port. The four-argument constructor
 * chains to the three-argument one and then overrides the port, which otherwise keeps its initial
 * value of 21.
 */
namespace Quabedor.Communication.FileTransfers
{
	/// <summary>
	/// Summary description for FTPInfo.
	/// </summary>
	public class FTPInfo
	{
		public FTPInfo(string remoteHost, string user, string password, int remotePort)
            : this(remoteHost, user, password)
		{
			_remotePort = remotePort;
		}

		/// <summary>
		/// Field initializers run before either constructor body, so 21 is in place unless the
		/// four-argument constructor replaces it.
		/// </summary>
		private int _remotePort = 21;

		public FTPInfo(string remoteHost, string user, string password)
		{
			_user = user;
			_password = password;
			_remoteHost = remoteHost;
		}

        #region Public Members
        #region Properties
        public string User
        {
            get { return this._user; }
            set { this._user = value; }
        }

        public string Password
        {
            get { return this._password; }
            set { this._password = value; }
        }

        public string RemoteHost
        {
            get { return this._remoteHost; }
            set { this._remoteHost = value; }
        }

        public int RemotePort
        {
            get { return this._remotePort; }
            set { this._remotePort = value; }
        }
        #endregion
        #endregion

        #region Private Members
        #region Fields
        private string _user;
		private string _password;
		private string _remoteHost;
        #endregion
        #endregion

    }
}

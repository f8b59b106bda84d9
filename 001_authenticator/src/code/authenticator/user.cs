namespace lanbelio.authenticator.core {
	/// <summary>
	/// User object that stores user information controlled by AuthenticationServer
	/// </summary>
	internal class User {
		internal User(string username, byte[] key) {
			this.username = username;
			this.key = key;
		}

		public string username;
		public byte[] key;
	}
}

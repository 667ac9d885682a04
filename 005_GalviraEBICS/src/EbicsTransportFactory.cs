namespace Galvira.EBICS
{
	/// <summary>
	/// This class is used to instantiate the transport.
	/// </summary>
	public static class EbicsTransportFactory
	{
		private static IEbicsTransportFactory g_aTransportFactory;

		/// <summary>
		/// Creates a transport through the configured factory, or the default transport if none is set.
		/// </summary>
		/// <returns>A transport instance.</returns>
		public static IEbicsTransport CreateTransport()
		{
			// A configured factory takes precedence; otherwise each call returns a new default
			// transport with the default timeout.
			if(g_aTransportFactory != null) {
				return g_aTransportFactory.CreateTransport();
			}
			return new EbicsTransport();
		}

		/// <summary>
		///  Is used to set the transport.
		/// </summary>
		public static IEbicsTransportFactory TransportFactory {
			get { return g_aTransportFactory; }
			// The setting is static and applies to every later CreateTransport call; assigning
			// null restores the default transport.
			set { g_aTransportFactory = value; }
		}
	}
}

namespace Galvira.FinTS
{
	/// <summary>
	/// SOCKS5 authentication methods (RFC 1928) a proxy may choose.
	/// </summary>
	public enum FinSocks5AuthenticationMethod : byte
	{
		UsernamePassword = 0x02
	}
}

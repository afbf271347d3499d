namespace Belveren
{
	/// <summary>
	/// メモリ上で値を隠して保持する値
	/// </summary>
	public interface ISecureValue<T>
	{
		T Value { get; set; }
	}
}

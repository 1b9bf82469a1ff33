namespace CyreZo
{
	/// <summary>
	/// Holds each SIMStateType of a SIM as set or not.
	/// </summary>
	public class SIMStateTypes
	{
		private bool[] m_blnStates = new bool[6];

		public bool getStatus(SIMStateType enState)
		{
			return m_blnStates[(int)enState];
		}

		public void setStatus(SIMStateType enState, bool blnValue)
		{
			m_blnStates[(int)enState] = blnValue;
		}
	}
}

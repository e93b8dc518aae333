/*
 * Pairs a name with an integer value in a plain holder.
 */
namespace Zero
{
	public class EngineEvent
	{

		public string Name;
		public int Value;

		public EngineEvent(string name, int value)
		{
			Name = name;
			Value = value;
		}
	}
}

// Stand-in for Yarn Spinner: the store of dialogue variables.
namespace Yarn
{
	public interface IVariableStorage
	{
		void SetValue(string variableName, bool boolValue);

		bool TryGetValue<T>(string variableName, out T result);
	}
}

using System.Threading;
using System.Threading.Tasks;
using Solnerel.Types;
using Solnerel.WebServiceModel;

namespace KVMClient.Internal
{
	/// <summary>
	/// Internal interface defining how the context change status monitors system state.
	/// </summary>
	internal interface IContextRetriever
	{
		/// <summary>
		/// Retrieves a new deviceContext.
		/// </summary>
		/// <param name="cancelToken">The cancel token.</param>
		/// <returns></returns>
		Task<Context> RetrieveNewContextAsync(CancellationToken cancelToken);

		/// <summary>
		/// Loads the context retriever marks.
		/// </summary>
		/// <param name="contextRequest">The context request.</param>
		void LoadContextRetrieverMarks(RetrieveContext contextRequest);

		/// <summary>
		/// Saves the context retriever marks.
		/// </summary>
		RetrieveContext SaveContextRetrieverMarks();
	}
}

/*
 * Holds an item's streamed video and audio inputs, each in a dictionary keyed by StreamId.
 */
using System.Collections.Generic;

using Solnerel.Device;
using Solnerel.Types;

namespace Solnerel.Rx
{
	internal class ListStoreItemStreams
	{
		/// <summary>
		/// Both dictionaries are created once and cannot be replaced; callers change only their
		/// contents.
		/// </summary>
		public IDictionary<StreamId, StreamedVideoInput> VideoStreamedInputs
		{
			get;
		} = new Dictionary<StreamId, StreamedVideoInput>( 4 );
		
		public IDictionary<StreamId, StreamedAudioInput> AudioStreamedInputs
		{
			get;
		} = new Dictionary<StreamId, StreamedAudioInput>( 4 );
	}
}

using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;


namespace Solnerel.Types
{
	/// <summary>
	/// The list of regions where to put the stream to build the layout on an audio/video output.
	/// </summary>
	[DataContract]
	[Api("The list of regions where to put the stream to build the layout on an audio/video output.")]
	public class DisplayOutputLayoutRegions
	{

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="id">Identifier of the layout regions.</param>
		/// <param name="regionByIndex">The list of regions.</param>
		public DisplayOutputLayoutRegions(int id, Dictionary<int, RectangleFloat> regionByIndex)
		{
			Id = id;
			// The regions are copied, so later changes to the caller's dictionary do not reach
			// this layout.
			RegionsByIndex = new Dictionary<int, RectangleFloat>(regionByIndex);
		}


		#region Properties 

		/// <summary>
		/// Identifier of the layout of stream regions.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Id", Description = "Identifier of the layout of stream regions.", IsRequired = true)]
		public int Id
		{
			get;
			private set;
		}

		/// <summary>
		/// List of region to be used according to the index of the stream.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "RegionsByIndex", Description = "Regions where to place the stream in the display according to its index.",  IsRequired = true)]
		public Dictionary<int, RectangleFloat> RegionsByIndex
		{ 
			get;
			private set;
		}

		/// <summary>
		/// Default display layout region in full screen.
		/// </summary>
		public static readonly DisplayOutputLayoutRegions Default = new DisplayOutputLayoutRegions(0, new Dictionary<int, RectangleFloat>(1)
		{
			{
				0, new RectangleFloat
				{
					Left = 0.0f, Top = 0.0f, Right = 1.0f, Bottom = 1.0f
				}
			}
		});

		#endregion
	}

}

/*
 * Declares the XML shapes exchanged with map clients. The XmlRoot and XmlElement names fix the
 * element names on the wire, so renaming a C# field leaves the XML unchanged, while changing a
 * name string changes what is read and written.
 */
using System;
using System.Xml.Serialization;

namespace City.Server
{
	[XmlRoot(ElementName = "PwRequest")]
	public class MapRequest
	{
		[XmlElement("mapName")]
		public String MapName;

		[XmlElement("opName")]
		public String OperationName;
	}

	/// <summary>
	/// Header of every response from ResponseSucceed and ResponseFailed; flag is 1 for success and
	/// 0 for failure.
	/// </summary>
	[XmlRoot(ElementName = "PwReturn")]
	public class MapResponse
	{
		[XmlElement("flag")]
		public int SucceedFlag = 1;

		[XmlElement("code")]
		public String ErrorCode = String.Empty;

		[XmlElement("errmsg")]
		public String ErrorMessage = String.Empty;
	}

	/// <summary>
	/// Carries no XML attributes, so its elements are named xmin, ymin, xmax and ymax exactly as
	/// written.
	/// </summary>
	public class MapRect
	{
		public double xmin;
		public double ymin;
		public double xmax;
		public double ymax;
	}

	[XmlRoot(ElementName = "PwMapDispOpr")]
	public class DrawMapRequest : MapRequest
	{
		[XmlElement("rcBox")]
		public MapRect Box;

		[XmlElement("nWidth")]
		public int Width;

		[XmlElement("nHeight")]
		public int Height;

		/// <summary>
		/// Comma-separated integer states, one per layer, which DrawMapByCache parses.
		/// </summary>
		[XmlElement("strLayerState")]
		public String LayerStates;

		[XmlElement("nDpi")]
		public int Dpi;

		[XmlElement("strImgType")]
		public String ImageType;
	}

	[XmlRoot(ElementName = "PwPicInfo")]
	public class DrawMapResponse
	{
		[XmlElement("strName")]
		public String PictureName;

		[XmlElement("nLen")]
		public long StreamLength;

		[XmlElement("XMin")]
		public double XMin;

		[XmlElement("YMin")]
		public double YMin;

		[XmlElement("XMax")]
		public double XMax;

		[XmlElement("YMax")]
		public double YMax;

		[XmlElement("x0")]
		public double X0;

		[XmlElement("y0")]
		public double Y0;

		[XmlElement("dRate")]
		public double Rate;
	}

	[XmlRoot(ElementName = "PwGetStartInfo")]
	public class GetStartInfoRequest : MapRequest
	{
	}

	[XmlRoot(ElementName = "PwStartInfo")]
	public class GetStartInfoResponse 
	{
		[XmlElement("strStartTime")]
		public String StartTime;
	}
}

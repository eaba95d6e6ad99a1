/*
 * Serializes a url data entry box, whose body holds Location as null-terminated UTF-8.
 */
using Containers;
using Mp4.MediaHeaders;

namespace App.Metadata.Names
{
	internal sealed class LocationFilter : IDataEntryBox
	{
		public string Location;
		public LocationFilter(byte version, uint flags)
			: base(BoxTypes.url, version, flags)
		{
		}
		public override BoxWriter Write(BoxWriter writer)
		{
			BoxWriter body = new BoxWriter();
			// Bit 1 of Flags set, or a null or empty Location, leaves the body empty.
			if ((base.Flags & 1u) == 0 && !string.IsNullOrEmpty(Location))
			{
				body.WriteNullTerminatedUtf8(Location);
			}
			body.AppendTo(writer);
			return base.Write(body);
		}
	}
}

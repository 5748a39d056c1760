using System;
using System.IO;
using System.Text;
using Ionic.Zip;

namespace Cyvanix.Cobitto
{
	public class CbtxZip
	{
		public static Cbtx Load (string path, string rootPath)
		{
			using (var f = File.OpenRead (path))
				return Load (f, rootPath);
		}

		public static Cbtx Load (Stream stream, string rootPath)
		{
			return ReadCbtx (stream, "index.xml", "index.bin", rootPath, false);
		}

		public static Cbtx ReadCbtx (Stream stream, string zipCbtxmlEntryName, string zipBinaryEntryName, string rootPath, bool createNewGuidIfNotExists)
		{
			// Unfortunately, Unity's Mono implementation does not have Seek(), so Ionic.Zip.ZipInputStream.Read() causes ArgumentException.
			// That's why we have to wrap it by .net MemoryStream which inherits Seek() method.
			
			// Zip.ZipInputStream in Ionic.Zip library does not open ZIP stream with flag ZipFlags.UNSUPPORTED(1 << 11), so we should use ZipFile.
			// http://dotnetzip.codeplex.com/SourceControl/latest#Zip/ZipFiles/ZipInputStream.cs
			// Unity Mono...GetBytes() is also buggy.
			long l = stream.Length;
			// The whole input is buffered because the archive is reopened from a seekable
			// MemoryStream; stream.Length must be known, and an input over int.MaxValue bytes
			// cannot fit one array.
			byte [] b = new byte [l];
			int p = 0;
			// Read may return fewer bytes than asked, so loop until the array is full; a zero
			// return before that means the stream ended early and throws.
			while (p < l) {
				var read = stream.Read (b, p, (int) (l - p));
				if (read <= 0)
					throw new EndOfStreamException ();
				p += read;
			}
			ZipFile z = ZipFile.Read (new MemoryStream (b), new ReadOptions () { Encoding = Encoding.UTF8, ReadProgress = null, StatusMessageWriter = null });
			var doc = z [zipCbtxmlEntryName];
			var bin = z [zipBinaryEntryName];
			
			// The binary entry is optional and yields null when absent; the XML entry is required,
			// so a missing one makes doc null and fails below.
			var binaryResult = bin == null ? null : GetBytesFromBinaryStream (bin.OpenReader (), bin.UncompressedSize);
			
			var reader = new CbtxReader () { CreateNewGuidIfNotExists = createNewGuidIfNotExists };
			using (var cstream = doc.OpenReader ())
				return reader.Read (cstream, binaryResult, rootPath);
		}
		
		static byte [] GetBytesFromBinaryStream (Stream stream, long count)
		{
			var result = new MemoryStream ();
			var buffer = new byte [81920];
			
			// Read() is buggy on Unity: it did not fill whole buffer. So we have to loop it.
			long read = 0;
			while (read < count) {
				// Each read asks for at most the remaining count or the buffer size, so no bytes
				// past the declared uncompressed size are taken.
				int n = stream.Read (buffer, 0, (int) Math.Min (count - read, buffer.Length));
				if (n <= 0)
					throw new EndOfStreamException ();
				result.Write (buffer, 0, n);
				read += n;
			}
			return result.ToArray ();
		}

		public static void Save (string path, Cbtx document)
		{
			using (Stream f = File.Create (path))
				WriteCbtx (f, "index.xml", document, true, true, true, false);
		}
		
		public static void WriteCbtx (Stream stream, string zipEntryName, Cbtx document, bool useBinaryBuffer, bool useXmlDeclaration, bool useLayoutsCollection, bool noCompress)
		{
			var z = new ZipFile (Encoding.UTF8);
			if (noCompress)
				z.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
			
			MemoryStream xmlStream = new MemoryStream(); // workaround for Unity. It causes NotSupportedException if zipping this stream directly.
			var cw = new CbtxWriter () { UseBinaryBuffer = useBinaryBuffer, UseXmlDeclaration = useXmlDeclaration, UseLayoutsCollection = useLayoutsCollection };
			using (cw) {
				// LastUpdated is set before writing so the saved XML carries the save time; the
				// caller's document object is changed too.
				document.LastUpdated = DateTime.UtcNow;
				var mstream = cw.Write (xmlStream, document);

				// Both streams were just written and sit at their end; rewinding lets the archive
				// read them from the start.
				xmlStream.Position = 0;
				if (mstream != null)
					mstream.Position = 0;
				z.AddEntry (zipEntryName, xmlStream);
				if (mstream != null)
					z.AddEntry ("index.bin", mstream);
				z.Save (stream);
			}
		}
		
		/// <summary>
		/// Returns the binary stream from the writer, which may be null; the caller owns it and its
		/// position is left as written.
		/// </summary>
		public static MemoryStream WriteCbtx (Stream xmlStream, Cbtx document, bool useBinaryBuffer = true, bool useXmlDeclaration = true, bool useLayoutsCollection = true)
		{
			var cw = new CbtxWriter () { UseBinaryBuffer = useBinaryBuffer, UseXmlDeclaration = useXmlDeclaration, UseLayoutsCollection = useLayoutsCollection };
			using (cw) {
				document.LastUpdated = DateTime.UtcNow;
				return cw.Write (xmlStream, document);
			}
		}
	}
}

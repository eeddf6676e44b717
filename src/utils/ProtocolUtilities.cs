/*
 * Builds a "wddp" XML message from whichever optional values are non-empty, writes it once to a
 * named pipe on the local machine, and returns the text it sent.
 */
using System.IO;
using System.IO.Pipes;
using System.Xml.Linq;

namespace ElraNo.net.obteren.arrow.utils {
	public static class ProtocolUtilities {

		public static string SendRunTemplateMessage(string templateFilename, string pipeName, string docId, string ddrGuid, string fromPipeName, string fromGuid, string properties) {
			XElement top = new XElement("wddp");
			XDocument doc = new XDocument(top);
			// A null or empty argument adds no element. Only the template filename is trimmed.
			if (!string.IsNullOrEmpty(templateFilename)) 
				top.Add(new XElement("template-drill-to", templateFilename.Trim()));
			if (!string.IsNullOrEmpty(docId))
				top.Add(new XElement("template-from", docId));
			if (!string.IsNullOrEmpty(ddrGuid))
				top.Add(new XElement("guid-ddr", ddrGuid));
			if (!string.IsNullOrEmpty(fromPipeName)) 
				top.Add(new XElement("pipe-from", fromPipeName));
			if (!string.IsNullOrEmpty(fromGuid)) 
				top.Add(new XElement("guid-from", fromGuid));
			if (!string.IsNullOrEmpty(properties)) 
				top.Add(new XElement("properties", properties));

			string command = doc.ToString();
			using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.Out)) {
				// Throws a TimeoutException if no pipe server accepts within 10 seconds, and
				// nothing is sent.
				pipeClient.Connect(10000);                      // wait up to 10 seconds
				using (StreamWriter sW = new StreamWriter(pipeClient)) {
					sW.AutoFlush = true;
					sW.Write(command);
				}
			}

			// The returned text matches what was written to the pipe.
			return command;
		}

	}

}

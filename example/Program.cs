/*
 * A command-line driver that picks one of three commands from the first argument and its argument
 * count. It reads the XML file whose path is given and passes the remaining arguments, in order,
 * to PbComXmlSigner, XmlSigner or EmailSender. It prints the result, or "sent", and returns 0. Any
 * other shape of arguments prints the usage line and returns 1.
 */
using System;
using System.IO;
using PBSend;

/// <summary>
/// Does the COM client's part: creates the project's classes, calls them with the command line's
/// values and prints what they return.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // With no arguments the command is empty, so it falls through to the usage branch.
        string command = args.Length > 0 ? args[0] : "";
        if (command == "sign-xml" && args.Length == 3)
        {
            Console.WriteLine(new PbComXmlSigner().SignXml(File.ReadAllText(args[1]), args[2]));
        }
        else if (command == "sign" && args.Length >= 4 && args.Length <= 6)
        {
            var signer = new XmlSigner();
            string document = File.ReadAllText(args[1]);
            // The argument count picks the overload: 4 gives Sign, 5 adds an element id, and 6
            // adds an encoding name, as in "sign a.xml c.p12 pw DatosEmision UTF-16LE".
            Console.WriteLine(args.Length == 4 ? signer.Sign(document, args[2], args[3])
                : args.Length == 5 ? signer.SignId(document, args[2], args[3], args[4])
                : signer.SignIdWithEncoding(document, args[2], args[3], args[4], args[5]));
        }
        else if (command == "send" && (args.Length == 13 || args.Length == 14))
        {
            var sender = new EmailSender();
            // int.Parse and bool.Parse throw on text they cannot read, and nothing here catches
            // that.
            sender.Init(args[1], int.Parse(args[2]), args[3], args[4], bool.Parse(args[5]));
            // A 14th argument both turns the attachment flag on and supplies its path; with 13
            // arguments an empty path is passed.
            sender.Send(args[6], args[7], args[8], args[9], args[10], args[11], bool.Parse(args[12]), args.Length == 14, args.Length == 14 ? args[13] : "");
            Console.WriteLine("sent");
        }
        else
        {
            Console.WriteLine("usage: sign-xml <xml-file> <pfx-file> | sign <xml-file> <cert-file> <password> [id [encoding]] | send <host> <port> <user> <password> <ssl> <from> <to> <cc> <reply-to> <subject> <body> <html> [attachment]");
            return 1;
        }
        return 0;
    }
}

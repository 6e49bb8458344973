// Example: signs in to a Zaltatra Forms server, uploads an application package, lists its form
// types, fills in the first control of the first one through _data, submits it, prints the new
// submission's title and XML document, and signs out.
// Usage: mono Example.exe <server url> <user> <password> <application zip>
using System;
using System.Collections.Specialized;

namespace Zaltatra.Forms.Client.Example
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: Example.exe <server url> <user> <password> <application zip>");
                return 2;
            }
            FormsService service = new FormsService(args[0], "Example");
            service.Login(args[1], args[2]);
            try
            {
                UserEntry user = service.GetUser(args[1].Split('@')[0]);
                ApplicationEntry app = user.ApplicationFeed.UploadAndInsertApplication(args[3]);
                Console.WriteLine("Application: " + app.Title.Text);
                FormTypeFeed formTypes = app.FormTypeFeed;
                foreach (FormTypeEntry formType in formTypes)
                    Console.WriteLine("Form type: " + formType.Title.Text);
                FormTypeEntry first = formTypes[0];
                string control = first.ControlTypeFeed[0].Title.Text;
                NameValueCollection data = new NameValueCollection();
                data.Add("_data", "{" + control + ":Hello from the example}");
                SubmissionEntry submission = first.CreateFormEntry(data).Submit();
                Console.WriteLine("Submission: " + submission.Title.Text);
                Console.WriteLine(submission.GetXml(submission.DocumentLinks[0]));
            }
            finally
            {
                service.Logout();
            }
            return 0;
        }
    }
}

/*
 * Uploads one file through the SendSafely client and reports the outcome in a result file. Main
 * checks the arguments, stores the progress file path in a static field, creates a package, adds
 * the optional recipient, then encrypts and uploads the file with a ProgressCallback.
 * ProgressCallback reads that static path to write each progress value, so the path must be set
 * before the upload starts. The result file gets "1" and the link on success, or "0" and the
 * message on a SendSafely error.
 */
using System;
using System.IO;


namespace SendSafelyConsoleApplication
{
    class ProgressCallback : SendSafely.ISendSafelyProgress
    {
        private int zero;
        private int one = 1;
        public void UpdateProgress(string prefix, double progress)
        {
            // If stopss.txt exists in the working directory, dividing by the zero field throws
            // DivideByZeroException, so this update writes nothing.
            if (System.IO.File.Exists("stopss.txt"))
            {
                zero = one / zero;
            }
            // Each call overwrites the file, so it holds only the latest value; Math.Round rounds
            // halves to even, so 42.5 becomes 42.
            File.WriteAllText(Program.ProgressPath(), Math.Round(progress).ToString());
          }
        }

    class Program
    {
        static string progressPath = string.Empty;
        private static void Main(string[] args)
        {
            
            string apiKeyPart2 = "API_KEY_PART_2";
            // Any count other than 6 or 7 returns without writing a result file; the seventh
            // argument is the recipient.
            if ((args == null) || ((args.Length != 6) && (args.Length!=7)))
            {
                return;
            }
            string linkurl = string.Empty;
            string apiKeyPart1 = "xxAPI_KEY_PART_1";
            string host = args[0];
            var user_name = args[1];
            string api_secret = args[2];
            string path_source = args[3];
            var saving_path = args[4];
            string recipient = string.Empty;string packageCreatedOk = string.Empty;
            bool hasRecipient = false;
            if (args.Length==7)
            {
                hasRecipient = true;
                recipient = args[6];
            }
            // Kept in a static field so ProgressCallback can reach the progress file path through
            // Program.ProgressPath().
            progressPath = args[5];
            SendSafely.ClientAPI api = new SendSafely.ClientAPI();
            // The key is the first part with its first two characters dropped, joined to the
            // second part.
            api.InitialSetup(host, apiKeyPart1.Substring(2)+apiKeyPart2, api_secret);
            try
            {
                api.VerifyCredentials();
                SendSafely.PackageInformation package_information = api.CreatePackage();
                // The id is kept before recipient and upload steps can fail, so the error handler
                // can delete the package.
                packageCreatedOk = package_information.PackageId;
                if (hasRecipient)
                {
                    api.AddRecipient(package_information.PackageId, recipient);
                }
                api.EncryptAndUploadFile(package_information.PackageId, package_information.KeyCode, path_source, new ProgressCallback());
                if (hasRecipient)
                {
                    linkurl = api.FinalizePackage(package_information.PackageId, package_information.KeyCode);
                }
                else
                {
                    linkurl = api.FinalizeUndisclosedPackage(package_information.PackageId, package_information.KeyCode);
                }
                // The result file's first line is 1 and its second line is the link.
                System.IO.File.WriteAllText(args[4], "1\n"+linkurl);
            }
            catch (SendSafely.Exceptions.BaseException bx)
            {
                // Only for these exception types is a created package deleted, giving for example
                // "0\nmessage. Deleted - Id#:abc".
                if (((bx is SendSafely.Exceptions.FileUploadException) || (bx is SendSafely.Exceptions.InvalidEmailException) || (bx is SendSafely.Exceptions.InvalidPhonenumberException) || (bx is SendSafely.Exceptions.InvalidRecipientException) || (bx is SendSafely.Exceptions.PackageFinalizationException) || (bx is SendSafely.Exceptions.ApproverRequiredException)))
                {
                    System.IO.File.WriteAllText(args[4], "0\n" + bx.Message);
                    if (!string.IsNullOrEmpty(packageCreatedOk))
                    {
                        api.DeleteTempPackage(packageCreatedOk);
                        System.IO.File.AppendAllText(args[4], ". Deleted - Id#:" + packageCreatedOk);
                    }
                }
                else
                {
                    
                    System.IO.File.WriteAllText(args[4], "0\n" + bx.Message);
                }
           }

        }
        public static string ProgressPath() { return progressPath; }
    }
}

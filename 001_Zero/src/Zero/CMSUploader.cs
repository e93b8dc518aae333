/*
 * Uploads each stored complaint's images and videos to Google Drive, then posts the complaint to
 * the remote endpoint, and reports progress to the UI through Xamarin.Forms MessagingCenter.
 * jobDispatcher drives the work. It reads CMSDB rows through SqlDba, uploads each file with
 * driveUploader on a fresh Drive service, and writes the returned file id back into the row's Ocms
 * JSON after every file. It marks the row as uploaded, then calls cmsSender until a server id
 * comes back. Because progress is saved per file and per flag, a rerun picks up where the last run
 * stopped.
 */
using Google.Apis.Drive.v3;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util.Store;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using File = Google.Apis.Drive.v3.Data.File;
using System.IO;
using Google.Apis.Http;

namespace zero
{
    /**
 * This file is responsible for performing the background Job to 
 * Upload the CMS Data.
 * */
    public class CMSUploader
    {
        /// <summary>
        /// The class holds no fields; every method builds the services and database handles it
        /// needs.
        /// </summary>
        public CMSUploader()
        {
        }


        /// <summary>
        /// Subscribers must register for sender type UploadProgress and the message name
        /// "UploadProgress" to receive these; Title carries the state ("In Progress", "Paused.",
        /// "Finished") and Message the detail text.
        /// </summary>
        public void send_message(string title, string message)
        {
            // Send a message to all other subscribers
            MessagingCenter.Send<UploadProgress>(new UploadProgress { Title = title, Message = message }, "UploadProgress");

        }
        /// <summary>
        /// Builds an authenticated Drive client from the service account settings in Constants;
        /// jobDispatcher calls this once per file upload, so no client is shared between files.
        /// </summary>
        public DriveService startDriveService()
        {
            // Full Drive scope, which covers creating files inside the cms_root folder.
            string[] Scopes = { DriveService.Scope.Drive };

            var saEmail = Constants.GServiceAccountEmail;
            var privateKey = Constants.GPrivateKey;

            // The token endpoint comes from Constants.token_url, and the private key is parsed
            // from its PEM text by FromPrivateKey.
            var credential = new ServiceAccountCredential(new ServiceAccountCredential
                .Initializer(saEmail, Constants.token_url)
            {
                Scopes = Scopes
            }.FromPrivateKey(privateKey));

            // BaseUri sends Drive requests to Constants.drive_url instead of the library's default
            // address.
            return new DriveService(new BaseClientService.Initializer
            {
                BaseUri = Constants.drive_url,
                HttpClientInitializer = credential,
                ApplicationName = Constants.AppName
            });
        }

        /// <summary>
        /// Builds a Gmail client with the same service account but only the send scope; emailSender
        /// is its only caller here.
        /// </summary>
        public GmailService startGmailService()
        {
            string[] Scopes = { GmailService.Scope.GmailSend };

            var saEmail = Constants.GServiceAccountEmail;
            var privateKey = Constants.GPrivateKey;

            // Unlike the Drive credential, no token URL is passed, so the library's default Google
            // token endpoint is used.
            var credential = new ServiceAccountCredential(new ServiceAccountCredential
                .Initializer(saEmail)
            {
                Scopes = Scopes
            }.FromPrivateKey(privateKey));

            return new GmailService(new Google.Apis.Services.BaseClientService.Initializer
            {
                HttpClientInitializer = credential,
                ApplicationName = Constants.AppName
            });
        }

        /**
     * This method is responsible for dispatching the 
     * Job to upload the data
     * */
        public async Task jobDispatcher(int oid)
        {
            // The method keeps looping until every selected row has been posted. While offline it
            // pauses, and after any error that escapes the inner retries it starts the pass again
            // from the database. Nothing in the body is awaited, so the sleeps and the blocking
            // .Result below all run on the caller's thread.
            send_message("In Progress", "Your complaint registration is initiated");
            // Becomes false only after a full pass has posted every selected row.
            bool status = true;
           
            while (status)
            {
                // Connectivity is checked once per pass; losing the network mid-pass shows up as
                // upload or post errors, which are retried below.
                if (INetworkStatus.IsConnected())
                {
                    try
                    {

                        // A new SqlDba is made on every pass, so each pass rereads the rows from
                        // disk.
                        var database = new SqlDba();
                        try
                        {
                            // Makes sure the CMSDB table exists before it is read; an existing
                            // table is kept, and any error here is ignored so reading can go on.
                            database.CreateTable<CMSDB>();
                        }
                        catch (Exception)
                        {

                        }
                        List<CMSDB> cmsdb = new List<CMSDB>();
                        // -1 selects every stored complaint; any other value selects only the row
                        // with that ID. If no row matches, the list is empty, the pass ends with 0
                        // == 0 and the job reports Finished.
                        if (oid != -1)
                        {
                            cmsdb = database.GetItems<CMSDB>().FindAll(c => c.ID == oid);
                            
                        }
                        else
                        {
                            cmsdb = database.GetItems<CMSDB>();
                        }
                        send_message("In Progress", "Reading unregistered complaints");

                        // Counts rows that are done (posted now or posted earlier). A row's loop
                        // exits only after incrementing it, so a pass that finishes without an
                        // exception ends with this equal to cmsdb.Count.
                        int pendingcms = 0;

                        for (int i = 0; i < cmsdb.Count; i++)
                        {
                            bool run_for_signle_complaint = true;
                            // Each row is retried in place until it is posted (see the post below),
                            // so later complaints wait for this one.
                            while (run_for_signle_complaint)
                            {
                                // A row goes through two phases. First its files are uploaded and
                                // uploaded is set to true. The loop then comes around again and
                                // takes the else branch, which does the post.
                                if (cmsdb[i].uploaded == false)
                                {
                                    bool image_status = false;
                                    bool video_status = false;
                                    //upload images and then videos

                                    Ocms ocm = JsonConvert.DeserializeObject<Ocms>(cmsdb[i].Ocms);
                                    send_message("In Progress", "Your complaint registration is initiated");
                                    // An empty image list counts as done at once (see the else
                                    // branch).
                                    if (ocm.Images.Count > 0)
                                    {
                                        int count = 0;
                                        bool run = true;
                                        // Repeats passes over all images until one pass accounts
                                        // for every image, either newly uploaded, already uploaded
                                        // or missing.
                                        while (run)
                                        {
                                            // Reset each pass because images already uploaded are
                                            // counted again through the else branch, so a full
                                            // pass is needed to reach the total.
                                            count = 0;
                                            send_message("In Progress", "Uploading images started");
                                            for (int k = 0; k < ocm.Images.Count; k++)
                                            {
                                                string image = ocm.Images[k];
                                                // A non-null id means an earlier pass or run already
                                                // uploaded this file, so a restarted job does not
                                                // upload it twice.
                                                if (ocm.image_uploadids[image] == null)
                                                {
                                                    try
                                                    {
                                                        send_message("In Progress", "Uploading image " + (k + 1).ToString() + "/" + ocm.Images.Count);
                                                        // A new Drive client is made per file, so no client
                                                        // lives on after a failure.
                                                        var driveservice = startDriveService();//connect to drive
                                                        var fileid = driveUploader(driveservice, "image", image);
                                                        ocm.image_uploadids[image] = fileid;
                                                        // The id is written into the row's JSON and saved
                                                        // right away, so progress survives a crash between
                                                        // files.
                                                        cmsdb[i].Ocms = JsonConvert.SerializeObject(ocm);
                                                        database.UpdateItem<CMSDB>(cmsdb[i]);
                                                        count++;
                                                        send_message("In Progress", "Uploading image " + (k + 1).ToString() + "/" + ocm.Images.Count + " Finished");
                                                    }
                                                    catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
                                                    {
                                                        // A file deleted since it was picked can never be sent, so it is skipped.
                                                        send_message("In Progress", "Image " + (k + 1).ToString() + "/" + ocm.Images.Count + " is missing, skipped");
                                                        // No id is stored for a missing file, so the next
                                                        // pass (if one runs because another image failed)
                                                        // tries it again and counts it as missing again.
                                                        count++;
                                                    }
                                                    catch (Exception)
                                                    {
                                                        send_message("In Progress", " Error Uploading image " + (k + 1).ToString() + "/" + ocm.Images.Count + " trying again");
                                                        // Waits 2.5 s before trying again, as the post does.
                                                        System.Threading.Thread.Sleep(2500);
                                                    }
                                                }
                                                else
                                                {
                                                    send_message("In Progress", "Uploading image " + (k + 1).ToString() + "/" + ocm.Images.Count + "already finished");
                                                    count++;
                                                }
                                            }

                                            // Example: with 3 images, if image 2 throws a network
                                            // error, this pass counts 2 of 3, and the next pass
                                            // counts 1 (already done), then 2 (uploaded now), then
                                            // 3 (already done) for 3 of 3, which ends the loop.
                                            if (count == ocm.Images.Count)
                                            {
                                                image_status = true;
                                                run = false;
                                                send_message("In Progress", "Uploading images finished");
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // With no images, the image step is treated as finished so
                                        // the video step can start.
                                        image_status = true;
                                        send_message("In Progress", "There are no images to upload.");
                                    }

                                    // Videos follow the same pass-until-all-counted pattern as
                                    // images, keyed by video_uploadids.
                                    if (ocm.Videos.Count > 0)
                                    {
                                        int count = 0;
                                        bool run = true;
                                        send_message("In Progress", "Uploading videos started");
                                        while (run)
                                        {
                                            count = 0;
                                            for (int k = 0; k < ocm.Videos.Count; k++)
                                            {
                                                string video = ocm.Videos[k];
                                                if (ocm.video_uploadids[video] == null)
                                                {
                                                    try
                                                    {
                                                        send_message("In Progress", "Uploading video " + (k + 1).ToString() + "/" + ocm.Videos.Count);
                                                        var driveservice = startDriveService();//connect to drive
                                                        var fileid = driveUploader(driveservice, type: "video", filepath: video);
                                                        ocm.video_uploadids[video] = fileid;
                                                        cmsdb[i].Ocms = JsonConvert.SerializeObject(ocm);
                                                        database.UpdateItem<CMSDB>(cmsdb[i]);
                                                        count++;
                                                        send_message("In Progress", "Uploading video " + (k + 1).ToString() + "/" + ocm.Videos.Count + " finished");
                                                    }
                                                    catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
                                                    {
                                                        send_message("In Progress", "Video " + (k + 1).ToString() + "/" + ocm.Videos.Count + " is missing, skipped");
                                                        count++;
                                                    }
                                                    catch (Exception)
                                                    {
                                                        send_message("In Progress", "Error in uploading video " + (k + 1).ToString() + "/" + ocm.Videos.Count + " trying again");
                                                        System.Threading.Thread.Sleep(2500);
                                                    }
                                                }
                                                else
                                                {
                                                    count++;
                                                    send_message("In Progress", "Uploading video " + (k + 1).ToString() + "/" + ocm.Videos.Count + " already finished");
                                                }

                                            }

                                            // The loop ends only when a whole pass accounts for
                                            // every video.
                                            if (count == ocm.Videos.Count)
                                            {
                                                video_status = true;
                                                run = false;
                                                send_message("In Progress", "Uploading videos finished.");
                                            }

                                        }
                                    }
                                    else
                                    {
                                        video_status = true;
                                        send_message("In Progress", "There are no videos to upload.");
                                    }

                                    // Each flag is set true either in its else branch or just
                                    // before its loop can end, so both are true here whenever this
                                    // point is reached.
                                    if ((image_status) && (video_status))
                                    {
                                        //change status to updated
                                        cmsdb[i].uploaded = true;
                                        // Saved before posting, so a later run goes straight to
                                        // the post without rechecking files.
                                        database.UpdateItem<CMSDB>(cmsdb[i]);
                                        send_message("In Progress", "Uploading images and videos is finished");
                                    }

                                }
                                else
                                {
                                    // EmailSent is the flag for the post to the remote endpoint; a
                                    // row already sent is only counted.
                                    if (cmsdb[i].EmailSent == false)
                                    {
                                        try
                                        {
                                            send_message("In Progress", "Sending your complaint " + i + ".");
                                            // .Result blocks until the post finishes; a network
                                            // failure surfaces as an exception that the catch
                                            // below handles with a 2.5 s wait.
                                            string respons = cmsSender(cmsdb[i]).Result;
                                            // SendDatacms returns the literal "false" for a
                                            // non-success HTTP status. In that case nothing is
                                            // saved and the loop posts again straight away with no
                                            // wait. Any other body is taken as the server's id for
                                            // the complaint.
                                            if (respons != "false")
                                            {
                                                cmsdb[i].EmailSent = true;
                                                // SentOn records local time when the post succeeded.
                                                cmsdb[i].SentOn = DateTime.Now;
                                                cmsdb[i].ServerId = respons;
                                                database.UpdateItem<CMSDB>(cmsdb[i]);
                                                pendingcms++;
                                                run_for_signle_complaint = false;
                                            }
                                            
                                        }
                                        catch (Exception)
                                        {
                                            send_message("In Progress", "Error in sending message. trying again");
                                            System.Threading.Thread.Sleep(2500);
                                        }
                                    }
                                    else
                                    {
                                        // Rows posted in an earlier run are counted so the pass
                                        // can still reach the total.
                                        pendingcms++;
                                        run_for_signle_complaint = false;
                                    }
                                }
                            }
                        }
                        // Ends the job only when every selected row was counted in this pass.
                        if (pendingcms == cmsdb.Count)
                        {
                            status = false;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        // The loop starts the next pass right away with no pause, rereading the
                        // rows from the database.
                        send_message("In Progress", "Something went wrong trying again");
                    }
                }
                else
                {
                    send_message("Paused.", "No network connection please turn your internet.");
                    // Waits 10 s between connectivity checks while offline.
                    System.Threading.Thread.Sleep(10000);
                }
            }

            // Reached only through the break above.
            send_message("Finished", "Your complaint has been registered successfully.");
        }

        /// <summary>
        /// Wraps a stored row for the remote endpoint and returns the response body, or "false"
        /// when the HTTP status is not a success. Network errors are not caught here and pass up to
        /// jobDispatcher.
        /// </summary>
        public async Task<string> cmsSender(CMSDB cmsdbobject)
        {
            remoteCMS remotedata = new remoteCMS();
            // Action, Public, Sender and Status are fixed values for every complaint sent from
            // here.
            remotedata.Action = "new";
            remotedata.Public = "true";
            remotedata.Sender = "anon";
            remotedata.Status = "0";
            // The whole row is sent as JSON, including its Ocms text with the Drive ids of the
            // uploaded files.
            remotedata.msg = JsonConvert.SerializeObject(cmsdbobject);
            RemoteData rd = new RemoteData();
            return await rd.SendDatacms(remotedata,Constants.cms_url);

        }

        /// <summary>
        /// Builds its own Gmail client and sends a fixed HTML message as the service account's own
        /// mailbox ("me"); any error is swallowed, so callers get no sign of failure.
        /// </summary>
        public void emailSender(GmailService gservice, string msg)
        {
            try
            {
                GmailService service = startGmailService();
                // The raw message follows RFC 2822: CRLF after each header, then an empty line
                // before the body.
                String plainText = "To: complaints@office.example,reporter@mail.example\r\n" +
                  "Subject: subject Test\r\n" +
                  "Content-Type: text/html; charset=us-ascii\r\n\r\n" +
                  "<h1>Body Test </h1>";

                Message g_message = new Message();
                // The Gmail API requires the whole raw message to be base64url-encoded in Raw.
                g_message.Raw = Base64UrlEncode(plainText);
                service.Users.Messages.Send(g_message, "me").Execute();
            }
            catch (Exception)
            {

            }



        }


        /// <summary>
        /// Turns standard Base64 into the URL-safe form: "+" becomes "-", "/" becomes "_" and "="
        /// padding is dropped. Example: "hi?" encodes to "aGk/" and becomes "aGk_"; "a" encodes to
        /// "YQ==" and becomes "YQ".
        /// </summary>
        public static string Base64UrlEncode(string input)
        {
            var inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
            return Convert.ToBase64String(inputBytes).Replace("+", "-").Replace("/", "_").Replace("=", "");
        }
        /// <summary>
        /// Uploads one local file into the cms_root Drive folder and returns the new Drive file id,
        /// which jobDispatcher stores for that file path.
        /// </summary>
        public string driveUploader(DriveService driveservice, string type, string filepath)
        {

            string namefile = "";
            // Names are a 14-digit local timestamp down to the second, plus .jpg or .mp4, so two
            // uploads in the same second get the same name. A type other than "image" or "video"
            // leaves the name empty.
            if (type == "image")
            {
                namefile = DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
            }
            else if (type == "video")
            {
                namefile = DateTime.Now.ToString("yyyyMMddHHmmss") + ".mp4";
            }

            var parents = new List<string>();
            // The file is created inside the single folder Constants.cms_root.
            parents.Add(Constants.cms_root);
            var fileMetadata = new Google.Apis.Drive.v3.Data.File()
            {
                Name = namefile,
                Parents = parents,
            };

            FilesResource.CreateMediaUpload request;

            // Throws if the local file is gone. The caller catches this and skips the file.
            using var stream = new System.IO.FileStream(filepath, System.IO.FileMode.Open);
            if (type == "image")
            {
                request = driveservice.Files.Create(fileMetadata, stream, "image/*");
            }
            else
            {
                request = driveservice.Files.Create(fileMetadata, stream, "video/*");
            }

            // Only the id field is asked for in the response, which is all the caller uses.
            request.Fields = "id";
            // Upload runs synchronously, and the stream stays open until the method returns, when
            // the using declaration disposes it.
            request.Upload();
            var file = request.ResponseBody;
            return file.Id;

        }
    }
}

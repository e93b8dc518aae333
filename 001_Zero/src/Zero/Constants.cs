/*
 * Static configuration read across the app: name and version, Google sign-in client IDs, endpoints
 * and redirect URIs, service account credentials and API scopes for the CMS, Apps Script
 * endpoints, the permitted email domain and the local SQLite file name. All members are plain
 * static fields rather than const or readonly, so any code can reassign them at runtime.
 */
using System;
using Xamarin.Forms;
using Google.Apis.Gmail.v1;
using Google.Apis.Drive.v3;

namespace zero
{
    public static class Constants
    {
		// App Name
		public static string AppName = "0";

		// App Version
		public static string versionno = "2.0.2";

		// OAuth
		// For Google Login
		public static string iOSClientId = "<insert IOS client ID here>";

		public static string AndroidClientId = "<insert Android client ID here>";

		// These values do not need changing
		public static string Scope = "https://www.googleapis.com/auth/userinfo.email";
		public static string AuthorizeUrl = "https://accounts.google.com/o/oauth2/auth";
		public static string AccessTokenUrl = "https://www.googleapis.com/oauth2/v4/token";
		public static string UserInfoUrl = "https://www.googleapis.com/oauth2/v2/userinfo";

		// Set these reversed client IDs in Info.plist in the iOS project and 
		// in the Android manifest in the Android project.
		public static string iOSRedirectUrl = "<insert IOS redirect URL here>:/oauth2redirect";
		/// <summary>
		/// These redirect values use a custom scheme followed by ":/oauth2redirect", which must
		/// match the scheme registered in each platform project.
		/// </summary>
		public static string AndroidRedirectUrl = "<insert Android redirect URL here>:/oauth2redirect";

		//CMS
		public static string GServiceAccountEmail = "<insert service account email here>";
		public static string GPrivateKey = "<insert service account private key here>";
		public static string Android_CustomUri = "<insert Android redirect URL here>";
		public static string Android_ClientID = "<insert Android client ID here>";
		/// <summary>
		/// Null means no client secret is sent for this client.
		/// </summary>
		public static string Android_ClientSecret = null;
		public static string Android_AuthorizationUri = "https://accounts.google.com/o/oauth2/auth";
		public static string Android_AccessTokenUri = "https://accounts.google.com/o/oauth2/token";
		public static string Android_RedirectUri = "urn:ietf:wg:oauth:2.0:oob:/oauth2redirect";
		/// <summary>
		/// OAuth 2.0 scopes are space-separated, so the Drive, userinfo and Gmail scopes are joined
		/// with single spaces into one string.
		/// </summary>
		public static string Android_Scopes = DriveService.Scope.Drive+" https://www.googleapis.com/auth/userinfo.email "+GmailService.Scope.GmailLabels+" "+GmailService.Scope.GmailModify+" "+GmailService.Scope.GmailSend;

		// App URLs
		public static string bus_url = "https://script.google.com/macros/s/<insert bus script ID here>/exec";
		/// <summary>
		/// Unlike the other endpoints, this one carries a fixed mode=new query parameter.
		/// </summary>
		public static string mess_url = "https://script.google.com/macros/s/<insert mess script ID here>/exec?mode=new";
		public static string people_url = "https://script.google.com/macros/s/<insert people script ID here>/exec";
		public static string contact_url = "https://script.google.com/macros/s/<insert contact script ID here>/exec";
		public static string rid_url = "https://script.google.com/macros/s/<insert rid script ID here>/exec";
		public static string cms_url = "https://script.google.com/macros/s/<insert cms script ID here>/exec";
		/// <summary>
		/// Holds the same address as cms_url.
		/// </summary>
		public static string cmsemailids_url = "https://script.google.com/macros/s/<insert cms script ID here>/exec";

		// Valid email address domain
		public static string coreDomain = "ixlabex.ac.in";

		// db name
		public static string DB_NAME = "zero_db.db3";

		//cms versioning
		public static string cms_version = "1";
		public static string cms_root = "<insert CMS root folder ID here>";
		// Google Drive and the token server of its service account
		public static string drive_url = "https://www.googleapis.com/drive/v3/";
		public static string token_url = "https://oauth2.googleapis.com/token";
		public static string cms_mess = "";
		public static string cms_bus = "";
		public static string cms_hostel = "";
		public static string cms_acad = "";
	}
}

/*
 * Talks to a web service for items, sign-in, profiles, friends, groups, forums, messages,
 * key-value pairs and notifications, and turns its XML answers into model objects. Most calls
 * build a request with Request, which puts authenticationToken in the query string, or with
 * RequestPost, whose callers put the token in a multipart body. ToStream then reads the answer
 * into memory through ResponseStreamCallback, and a continuation parses it into a Result for the
 * React callback. Sign-in comes first: UpdateSignInState stores the token and User and may replace
 * the shared DownloadUri. Blocking calls go through ToMemoryStream instead, and the define keeps
 * the LogUri calls compiled in.
 */
#define UNITY_3_4
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Cyvanix.Cobitto.Unity;
namespace Cyvanix.Cobitto.Net
{
	/// <summary>
	/// Holds one session's credentials, platform and token. Answers to asynchronous calls arrive on
	/// thread-pool callbacks, so a React callback may run on a different thread from the caller.
	/// </summary>
	public class ItemManagerClient
	{
		/// <summary>
		/// Static, so it is shared by every instance. UpdateSignInState replaces it whenever a
		/// sign-in answer carries an ItemDownload element, and DownloadMilerelItemStream(Guid)
		/// appends the id and extension to it.
		/// </summary>
		public static string DownloadUri = "https://s3.amazonaws.com/cobitto_cbtx_production/";
		/// <summary>
		/// Every path is appended by plain string concatenation, so the relative paths used below
		/// (such as "api/v1/...") rely on this ending with a slash.
		/// </summary>
		public static string ServerUri = "http://itemmanager.example/";
		/// <summary>
		/// Built from ServerUri on each read, so it follows any change to ServerUri.
		/// </summary>
		public static string ServerItemsHtmlUri{get{return ServerUri+"aspect_items";}}
		
		/// <summary>
		/// Suffix added after the Guid text when DownloadMilerelItemStream builds a download
		/// address from an id.
		/// </summary>
		private string @extension=".cbtx";
		/// <summary>
		/// Copied in by SetAccount. It is sent as account_name only when non-empty, and
		/// EditPassword also puts it in the request path.
		/// </summary>
		private string accountName="";
		private string email="";
		/// <summary>
		/// Sent on every sign request, and sent as old_password by EditPassword. It is overwritten
		/// with the new password only after the server reports success.
		/// </summary>
		private string password="";
		/// <summary>
		/// Null means signed out (see IsSignedIn). When null, the string concatenations in Request
		/// produce an empty "auth_token=" value rather than failing.
		/// </summary>
		private string authenticationToken;
		
		/// <summary>
		/// Milliseconds: 10 * 1000 = 10000 for downloads. The Timeout property governs only
		/// synchronous calls, so the asynchronous paths pass these values to RegisterTimeout
		/// instead.
		/// </summary>
		public int DownloadRequestTimeoutMilliseconds = 10 * 1000;
		public int DownloadReadWriteTimeoutMilliseconds = 10 * 1000;

		/// <summary>
		/// 1 * 60000 = 60000 ms for a whole upload or sign request, and 10000 ms for each read or
		/// write on its stream.
		/// </summary>
		public int UploadRequestTimeoutMilliseconds = 1 * 60000;
		public int UploadReadWriteTimeoutMilliseconds = 10 * 1000;

		/// <summary>
		/// Optional. CreateSignRequest sends it only when it is non-empty.
		/// </summary>
		private string platform;
		/// <summary>
		/// Takes effect at the next sign request. Neither the token nor User is touched here.
		/// </summary>
		public void SetAccount(Account account){
			this.accountName = account.Name;
			this.email = account.Email;
			this.password = account.Password;
		}
		
		/// <summary>
		/// Stored for later sign requests only. Nothing already running is affected.
		/// </summary>
		public void SetPlatform(string platform){
			this.platform = platform;
		}
		
		/// <summary>
		/// Handoff fields for the blocking SignIn. The callback thread writes them and SignIn polls
		/// them, so both are volatile so that each poll sees the latest write.
		/// </summary>
		private volatile HttpWebRequest syncRequest;
		private volatile Exception syncEx;

		/// <summary>
		/// Query drops a null tag or range, so either filter can be left out. The range is sent as
		/// its ToString text.
		/// </summary>
		public void GetForums(string tag,Range range,React<GroupRegistry> react){
			var query=new Query();
			query.Append("tag",tag);
			query.Append("range",range);
			var request=Request("GET","api/v1/forums.xml",query);
			ToStream(request,(stream,ex)=>{
				// Only a null stream counts as failure here. An error status that still carries a
				// body is parsed, and its exception is passed along with the result.
				if(stream==null){
					react(null,ex);
				}
				else{
					react(ToResultGroupRegistry(stream),ex);
				}
			});
		}
		
		/// <summary>
		/// The boundary is the current time formatted with the invariant culture. The token travels
		/// in the form body, not in the URL.
		/// </summary>
		public void AddForum(string name,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString(CultureInfo.InvariantCulture));
			data.Append("auth_token",authenticationToken);
			data.Append("name",name);
			RequestPost("api/v1/forums.xml",data,(request,ex)=>ToResult(request,react,ex));
		}

		/// <summary>
		/// Each field is sent only when it is set. Tags are joined by ToTrimmedCsv into a single
		/// form value.
		/// </summary>
		public void AddForumFolder(Folder folder,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString(CultureInfo.InvariantCulture));
			data.Append("auth_token",authenticationToken);
			if(folder.Name!=null) data.Append("name",folder.Name);
			if(folder.Tags!=null) data.Append("tags",folder.Tags.ToTrimmedCsv());
			if(folder.Query!=null) data.Append("query",folder.Query);
			RequestPost("api/v1/forum_folders.xml",data,
			            (request,ex)=>ToResult(request,react,ex));
		}
		/// <summary>
		/// PUT with the fields in the query string. Query.Append skips a null name, so an unnamed
		/// folder leaves the name unchanged on the request.
		/// </summary>
		public void EditForumFolder(Folder folder,React<bool> react){
			var query=new Query();
			query.Append("name",folder.Name);
			if(folder.Tags!=null) query.Append("tags",folder.Tags.ToTrimmedCsv());
			if(folder.Query!=null) query.Append("query",folder.Query);
			var request=Request("PUT",string.Format("api/v1/forum_folders/{0}.xml",folder.Id),query);
			ToResult(request,react);
		}
		/// <summary>
		/// Returns what ToResult gives back, which is null when the request could not be started.
		/// </summary>
		public IAsyncResult RemoveForumFolder(Guid folderId,React<bool> react){
			var request=Request("DELETE",string.Format("api/v1/forum_folders/{0}.xml",folderId));
			return ToResult(request,react);
		}
		/// <summary>
		/// Style and Channel fall back to Default and Public when they are missing. Content is the
		/// element's whole InnerText, meaning all text beneath it.
		/// </summary>
		private static Topic ReadTopic(XmlElement element)
		{
			return new Topic{
				Id=element.ReadGuid("Id"),
				Style=element.Read<TopicStyle>("Style",TopicStyle.Default),
				Channel=element.Read<Channel>("Channel",Channel.Public),
				Category=element.ReadString("Category"),
				Sender=element.ReadGuid("Sender"),
				Receiver=element.ReadGuid("Receiver"),
				Content=element.InnerText,
				LastUpdated=element.ReadDateTime("LastUpdated")
			};
		}
		/// <summary>
		/// GetElementsByTagName searches all descendants, not only direct children, so nested Topic
		/// elements are collected as well.
		/// </summary>
		private static List<Topic> ReadTopics(XmlElement element){
			var topics=new List<Topic>();
			foreach(XmlElement it in element.GetElementsByTagName("Topic")){
				topics.Add(ReadTopic(it));
			}
			return topics;
		}
		/// <summary>
		/// Expects the root element to be named Topics. Without it, the null element makes
		/// ReadTopics fail with a NullReferenceException.
		/// </summary>
		private static List<Topic> ReadTopics(XmlDocument document)
		{
			var cobittoElement=document["Topics"];
			return ReadTopics(cobittoElement);
		}
		
		/// <summary>
		/// Uses ToVoidResult because this answer has no Message or Error under its root, so
		/// Result.Message stays null.
		/// </summary>
		private static Result<List<Topic>> ToResultTopics(Stream stream)
		{
			XmlDocument document;
			var rs=ToVoidResult<List<Topic>>(stream,out document);
			rs.Content=ReadTopics(document);
			return rs;
		}
		
		

		/// <summary>
		/// The path has no api/v1 prefix and no query, and it goes through the two-argument
		/// Request.
		/// </summary>
		public void GetTopics(React<List<Topic>> react)
		{
			var request=Request("GET","topics.xml");
			ToStream(request,(stream,ex)=>{
				if(stream==null){
					react(null,ex);
				}
				else{
					react(ToResultTopics(stream),ex);
				}
			});
		}
		
		/// <summary>
		/// True once UpdateSignInState has stored a token. It turns false after any sign-out path
		/// or after a sign-in answer that has no AuthToken.
		/// </summary>
		public bool IsSignedIn{get{return authenticationToken!=null;}}
		/// <summary>
		/// Blocking sign-in. It waits for the body to be written on the callback thread, then reads
		/// the answer on this thread and throws unless the server reports success.
		/// </summary>
		public void SignIn(){
			// Cleared first so that values left over from an earlier call cannot end the wait
			// before the new request is ready.
			syncRequest=null;
			syncEx=null;
			CreateSignRequest(SignAction.SignIn,(request2,ex2)=>{
				syncRequest=request2;syncEx=ex2;
			});
			// Polls every millisecond. The wait ends when the callback stores either the request
			// or an exception.
			while(syncRequest==null && syncEx==null){
				Thread.Sleep(1);
			}
			// Rethrows on the caller's thread the failure captured on the callback thread.
			if(syncEx!=null) throw syncEx;
			// ToMemoryStream returns error bodies as well, so a rejected sign-in still reaches
			// UpdateSignInState and clears the token.
			var stream=ToMemoryStream(syncRequest);
			var rs=UpdateSignInState(stream);
			// UpdateSignInState has already updated the token and User at this point, so state
			// changes before this throw.
			if(rs.MessageCode!=MessageCode.Success){
				throw new Exception("Message: "+rs.Message);
			}		
		}
		/// <summary>
		/// An unknown mode maps to the empty string, so the request is sent to ServerUri itself.
		/// </summary>
		private static string ToUri(SignAction mode)
		{
			switch(mode){
			case SignAction.SignIn: return "api/v1/tokens/sign_in.xml";
			case SignAction.SignUp: return "api/v1/tokens/sign_up.xml";
			default: return "";
			}
		}
		
		//サインイン
		private IAsyncResult CreateSignRequest(SignAction mode,Action<HttpWebRequest,Exception> react){
			// Form-urlencoded body. EscapeDataString encodes reserved characters, for example
			// "a+b@x" becomes "a%2Bb%40x", so they cannot be read as separators.
			var postDataString="email="+Uri.EscapeDataString(email)+"&password="+Uri.EscapeDataString(password);
			if(!string.IsNullOrEmpty(accountName)){
				postDataString+="&account_name="+Uri.EscapeDataString(accountName);
			}
			if(!string.IsNullOrEmpty(platform)){
				postDataString+="&platform="+Uri.EscapeDataString(platform);
			}
			// Only the path from ToUri varies. The same code path serves both sign-in and sign-up.
			var request=(HttpWebRequest)WebRequest.Create(ServerUri+ToUri(mode));
			request.Timeout=UploadRequestTimeoutMilliseconds;
			request.ReadWriteTimeout=UploadReadWriteTimeoutMilliseconds;
			// ContentLength must be the byte count, not the character count. For example, "é"
			// encodes to two UTF-8 bytes.
			var postData=Encoding.UTF8.GetBytes(postDataString);
			request.Method="POST";
			request.ContentType="application/x-www-form-urlencoded";
			request.ContentLength=postData.Length;
			// The continuation runs once the request stream is available. It writes the body and
			// only then hands the request back, so the caller may start reading the answer.
			var result=request.BeginGetRequestStream(RequestStreamCallback,new RequestState{
				Request=request,
				React=(outputStream,ex)=>{
					if(ex!=null){
						react(request,ex);
						return;
					}
					// The output stream is disposed by RequestStreamCallback's using block after
					// this lambda returns, which completes the body.
					outputStream.Write(postData,0,postData.Length);
					outputStream.Flush();
					react(request,null);
				}
			});
			// If the request stream is not obtained within the upload timeout, TimeoutCallback
			// aborts the request and react receives the resulting exception.
			RegisterTimeout(request,result,UploadRequestTimeoutMilliseconds);
			return result;
		}
		
		/// <summary>
		/// Parses a sign-in or sign-up answer and updates session state. The lock serializes
		/// concurrent answers so that the token, DownloadUri and User come from the same answer.
		/// </summary>
		public Result<bool> UpdateSignInState(Stream resultStream){
			lock(this){
				XmlDocument document;
				// ToResult requires a Message element under the root. Without it, this throws
				// before any state is changed.
				var result=ToResult<bool>(resultStream,out document);
				// Success needs both no Error element and a Success message code. A Success
				// message with an Error element still yields false.
				result.Content=result.Error==null && result.MessageCode==MessageCode.Success;
				var cobittoElement=document.DocumentElement;
				var authTokenElement=cobittoElement["AuthToken"];
				// A missing AuthToken clears the token, so a rejected sign-in also signs the
				// client out.
				authenticationToken=authTokenElement==null?null:authTokenElement.InnerText;
				Log("UpdateSignInState Message = "+result.Message);
				var itemDownloadElement=cobittoElement["ItemDownload"];
				if(itemDownloadElement!=null){
					// Replaces the static address for every instance, not only this one.
					DownloadUri=itemDownloadElement.InnerText;
				}
				// ReadUser returns null when the answer has no User element.
				User=ReadUser(cobittoElement["User"]);
				return result;
			}
		}
		public User User{get;protected set;}
		
		/// <summary>
		/// Posts the email as a form to a page rather than the XML API. Success is decided by
		/// ToResetPasswordResult finding "redirected" in the answer text, and the catch only logs
		/// errors thrown while setting up the request.
		/// </summary>
		[Obsolete]
		public void ResetPasswordViaHtml(string email,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString(CultureInfo.InvariantCulture));
			data.Append("user[email]",email);
			try{
				RequestPost("users/password",data,
				            (request,ex)=>{
					ToResetPasswordResult(request,react,ex);
				});
			}catch(Exception ex){
				Log(ex);
			}
		}
		
		/// <summary>
		/// GET with the email in the query string. The answer is judged by the standard Message and
		/// Error check in ToResult.
		/// </summary>
		public void ResetPassword(string email,React<bool> react){
			var query=new Query();
			query.Append("email",email);
			var request=Request("GET","api/v1/tokens/request_reset_password.xml",query);
			ToResult(request,react);
		}
		
		
		/// <summary>
		/// Asynchronous sign-in or sign-up in two steps: first the body is written, then the answer
		/// is read. A failure at either step reaches react with a null result.
		/// </summary>
		public void Sign(SignAction mode,React<bool> react){
			CreateSignRequest(mode,(request,ex)=>{
				if(ex!=null){
					react(null,ex);
				}
				else{
					ToStream(request,(stream,ex2)=>{
						// Unlike ToResult, this checks the exception rather than the stream, so an
						// error body delivered together with an exception is not parsed here.
						if(ex2!=null){
							react(null,ex2);
						}
						else{
							react(UpdateSignInState(stream),ex2);
						}	
					});
				}
			});
		}
		
		/// <summary>
		/// The account name goes into the raw query string unchanged, without Query's escaping.
		/// </summary>
		public void IsAccountAvailable(Account account,React<bool> react){
			var request=Request("GET","api/v1/tokens/account_available.xml",string.Format("account_name={0}",account.Name));
			ToResult(request,(react2,ex)=>{
				// Content is replaced with true only when Message is exactly "Available",
				// overriding the success flag that ToResult computed.
				if(react2!=null){react2.Content=react2.Message=="Available";}
				react(react2,ex);
			});
		}

		/// <summary>
		/// Asynchronous sign-out. The token is dropped only after the server reports success, so a
		/// failed request leaves the client signed in.
		/// </summary>
		public void SignOut(React<bool> react){
			var request=Request("DELETE","api/v1/tokens/sign_out.xml");
			ToResult(request,(react2,ex)=>{
				if(react2!=null && react2.Content){authenticationToken=null;}
				react(react2,ex);
			});
		}

		/// <summary>
		/// Forgets the token locally without telling the server.
		/// </summary>
		public void SignOutWithoutRequest(){
			authenticationToken=null;
		}
		
		/// <summary>
		/// Blocking sign-out. It throws when not signed in and expects a Result root with a Message
		/// child.
		/// </summary>
		public void SignOut(){
			if(!IsSignedIn){
				throw new InvalidOperationException("Not signed in");
			}
			var request=(HttpWebRequest)WebRequest.Create(ServerUri+"api/v1/tokens/sign_out.xml?auth_token="+authenticationToken);
			request.Timeout=DownloadRequestTimeoutMilliseconds;
			request.ReadWriteTimeout=UploadReadWriteTimeoutMilliseconds;
			request.Method="DELETE";
			using(var stream=ToMemoryStream(request)){
				var document=new XmlDocument();
				document.Load(stream);
				var resultElement=document["Result"];
				var messageElement=resultElement["Message"];
				// "Invalid token" is accepted too, because in that case the server no longer holds
				// the token either, and the token is dropped below in both cases.
				if(messageElement.InnerText!="Success" && messageElement.InnerText!="Invalid token"){
					throw new Exception("Message: "+messageElement.InnerText);
				}
			}
			authenticationToken=null;
		}
		
		/// <summary>
		/// Reads a whole answer synchronously into memory. The caller owns the returned stream. A
		/// non-200 status that does not throw becomes an Exception named after the status, for
		/// example "Created" for 201.
		/// </summary>
		public static MemoryStream ToMemoryStream(WebRequest request){
			try{
				using(var response=request.GetResponse()){
					var httpResponse=(HttpWebResponse)response;
					if(httpResponse.StatusCode!=HttpStatusCode.OK){
						throw new Exception(""+httpResponse.StatusCode);
					}
					using(var sourceStream=response.GetResponseStream()){
						return ReadAll(sourceStream);
					}
				}
			}catch(WebException ex){
				// A timeout or a refused connection has no response to read.
				if(ex.Response==null) throw;
				// An HTTP error status such as 404 throws a WebException that still carries the
				// response. Its body is returned instead, so callers can parse the server's
				// Message and Error.
				using(var response=ex.Response){
					using(var sourceStream=response.GetResponseStream()){
						return ReadAll(sourceStream);
					}
				}
			}
		}
		
		// Reads to the end: a chunked answer has no length (-1), and an answer cut short ends the read
		// instead of waiting for bytes that never come.
		private static MemoryStream ReadAll(Stream sourceStream){
			// The position is rewound so that the XML loader or LogAsText starts reading from the
			// first byte.
			var stream=new MemoryStream();
			sourceStream.CopyTo(stream);
			stream.Position=0L;
			return stream;
		}

		/// <summary>
		/// Runs when the request stream is ready. The using block disposes the stream after React
		/// has written the body. An exception thrown inside React itself is also caught here, and
		/// React is then called a second time with a null stream.
		/// </summary>
		private static void RequestStreamCallback(IAsyncResult result){
			var requestState=(RequestState)result.AsyncState;
			try{
				using(var stream=requestState.Request.EndGetRequestStream(result)){
					requestState.React(stream,null);
				}
			}catch(Exception ex){
				Log("Exception at RequestStreamCallback");
				Log(ex);
				requestState.React(null,ex);
			}
		}

		/// <summary>
		/// Runs when the answer arrives or the request fails. It always hands React a fully
		/// buffered MemoryStream or null. Error bodies thrown as WebException are delivered with a
		/// null exception. An exception thrown by React itself falls to the last handler, so
		/// continuations are called again with null and that exception.
		/// </summary>
		private static void ResponseStreamCallback(IAsyncResult result){
			var requestState=(RequestState)result.AsyncState;
			if(requestState.React==null){
				Log("ResponseStreamCallback: react is null.");
			}
			Log("ResponseStreamCallback");
				try{
				using(var response=requestState.Request.EndGetResponse(result)){
					var httpResponse=(HttpWebResponse)response;
					// A non-200 status that does not throw is only logged. The body is still
					// delivered with no exception.
					if(httpResponse.StatusCode!=HttpStatusCode.OK){
						Log(""+httpResponse.StatusCode);
					}
					try{
						using(var sourceStream=response.GetResponseStream()){
							var stream=ReadAll(sourceStream);
							// Logs the whole body and rewinds it, so React still reads from the
							// start.
							LogAsText(stream);
							requestState.React(stream,null);
						}
					}catch(WebException ex2){
						Log("Exception at 1");
						Log(ex2);
						try{
							// A WebException while reading the body may carry a response of its
							// own. That body is delivered together with the exception.
							var httpResponse2=(HttpWebResponse)ex2.Response;
							using(var sourceStream=httpResponse2.GetResponseStream()){
								var stream=ReadAll(sourceStream);
								LogAsText(stream);
								requestState.React(stream,ex2);
							}
						}catch(Exception ex6){
							Log("Exception at 6");
							requestState.React(null,ex6);
						}
					}
				}
			}catch(WebException ex2){
				Log("Exception at 2");
				Log(ex2);
				// Timeouts, aborts and connection failures have no response. They reach React as a
				// null stream plus the WebException.
				var response=(HttpWebResponse)ex2.Response;
				if(response==null){
					Log("without response");
					requestState.React(null,ex2);
				}
				else{
					try{
						using(var sourceStream=response.GetResponseStream()){
							var stream=ReadAll(sourceStream);
							LogAsText(stream);
							// The server's error body is handed on with a null exception, so the
							// caller's parser reads its Message and Error just as for a success.
							requestState.React(stream,null);
						}
					}catch(Exception ex3){
						Log("Exception at 3");
						Log(ex3);
						requestState.React(null,ex3);
					}
				}
			}catch(Exception ex5){
				Log("Exception at 5");
				Log(ex5);
				requestState.React(null,ex5);
			}
			finally{
				// Runs on every path. The body is already in memory, so aborting only releases the
				// connection, and after a timeout abort it has no further effect.
				requestState.Request.Abort();
			}
		}
		
		/// <summary>
		/// Both overloads log through Unity's Debug.Log, so output goes to the Unity console and
		/// log file.
		/// </summary>
		private static void Log(string text){
			UnityEngine.Debug.Log(text);
		}
		private static void Log(Exception ex){
			UnityEngine.Debug.Log(""+ex);
		}

		/// <summary>
		/// The StreamReader is not disposed, because disposing it would close the stream. The
		/// position is reset so the caller can parse the same bytes.
		/// </summary>
		private static void LogAsText(Stream resultStream){
			var text=new StreamReader(resultStream).ReadToEnd();
			resultStream.Position=0L;
			Log(text);
		}
		
		/// <summary>
		/// Starts the asynchronous answer and arms its timeout. If BeginGetResponse throws right
		/// away, react runs on the caller's thread with a null stream and the method returns null.
		/// </summary>
		public IAsyncResult ToStream(HttpWebRequest request,Action<Stream,Exception> react){
			try{
				var result=request.BeginGetResponse(ResponseStreamCallback,new RequestState { Request=request,React=react});
				RegisterTimeout(request,result,DownloadRequestTimeoutMilliseconds);
				return result;
			}catch(Exception ex){
				Log("Exception at 7");
				react(null,ex);
				return null;
			}
		}
		/// <summary>
		/// Waits once on the operation's handle. If the handle is not signalled within
		/// timeoutMilliseconds, TimeoutCallback aborts the request, and the pending End call then
		/// throws a WebException that the callbacks report.
		/// </summary>
		private static void RegisterTimeout(HttpWebRequest request,IAsyncResult result,int timeoutMilliseconds){
			ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle,TimeoutCallback,request,timeoutMilliseconds,true);
		}
		
		/// <summary>
		/// The query is appended as given, so it must begin with "?". For example, "?tag=x" gives
		/// ".../registry.xml?tag=x&amp;auth_token=T".
		/// </summary>
		public MemoryStream GetMilerelItemRegistryStream(string query){
			string uri=ServerUri+"aspect_items/registry.xml";
			if(!string.IsNullOrEmpty(query)){
				uri+=query+"&auth_token="+authenticationToken;
			}
			else{
				uri+="?auth_token="+authenticationToken;
			}
			var request=(HttpWebRequest)WebRequest.Create(uri);
			request.Timeout=DownloadRequestTimeoutMilliseconds;
			request.ReadWriteTimeout=DownloadReadWriteTimeoutMilliseconds;
			return ToMemoryStream(request);
		}
		/// <summary>
		/// Blocks until the whole registry answer is in memory, then parses it with
		/// DocumentRegistryReader.
		/// </summary>
		public DocumentRegistry GetMilerelItemRegistry(string query){
			return DocumentRegistryReader.Read(GetMilerelItemRegistryStream(query));
		}
		
		/// <summary>
		/// Only addresses whose text starts with "https:" are treated as HttpWebRequest and get a
		/// ReadWriteTimeout. Every other scheme gets only the general Timeout.
		/// </summary>
		public MemoryStream DownloadMilerelItemStream(Uri uri){
			if(uri.ToString().StartsWith("https:")){
				var request=(HttpWebRequest)WebRequest.Create(uri);
				request.Timeout=DownloadRequestTimeoutMilliseconds;
				request.ReadWriteTimeout=DownloadReadWriteTimeoutMilliseconds;
				return ToMemoryStream(request);
			}
			else{
				var request=WebRequest.Create(uri);
				request.Timeout=DownloadRequestTimeoutMilliseconds;
				return ToMemoryStream(request);
			}
		}
		/// <summary>
		/// Builds DownloadUri plus the Guid in its default hyphenated form plus the extension, and
		/// reads it synchronously with the download timeouts.
		/// </summary>
		public MemoryStream DownloadMilerelItemStream(Guid id){
			var request=(HttpWebRequest)WebRequest.Create(DownloadUri+id.ToString()+extension);
			request.Timeout=DownloadRequestTimeoutMilliseconds;
			request.ReadWriteTimeout=DownloadReadWriteTimeoutMilliseconds;
			return ToMemoryStream(request);
		}

		/// <summary>
		/// The caller configures the request. Only the buffered read is shared with the other
		/// overloads.
		/// </summary>
		public MemoryStream DownloadMilerelItemStream(WebRequest request){
			return ToMemoryStream(request);
		}
		
		/// <summary>
		/// Serializes the item into an in-memory archive whose entry is named index.xml, then sends
		/// the bytes through the byte-array overload.
		/// </summary>
		public DocumentRegistry UploadMilerelItem(Cbtx item,string fileName){
			var cbtxMemoryStream=new MemoryStream();
			CbtxZip.WriteCbtx(cbtxMemoryStream,"index.xml",item,true,true,true,false);
			var data=cbtxMemoryStream.ToArray();
			cbtxMemoryStream.Dispose();
			return UploadMilerelItem(data,fileName);
		}
		
		public DocumentRegistry UploadMilerelItem(byte[] item,string fileName){
			// UtcNow ticks give a digits-only boundary that changes from call to call.
			var boundary=DateTime.UtcNow.Ticks.ToString();
			var data=new MultipartFormData(boundary);
			data.Append("auth_token",authenticationToken);
			data.Append("cbtx_files[]",item,fileName);
			return Post(data);
		}
		
		/// <summary>
		/// Every item is sent under the same repeated field with the file name "x.cbtx". An empty
		/// list sends only the token.
		/// </summary>
		public DocumentRegistry UploadMilerelItems(List<byte[]> items){
			var boundary=DateTime.UtcNow.Ticks.ToString();
			var data=new MultipartFormData(boundary);
			data.Append("auth_token",authenticationToken);
			foreach(var it in items){
				data.Append("cbtx_files[]",it,"x.cbtx");
			}
			return Post(data);
		}
		
		/// <summary>
		/// Synchronous upload of a finished multipart body. GetBytes closes the form, so data
		/// cannot be appended to afterwards, and the answer is parsed as a DocumentRegistry.
		/// </summary>
		private DocumentRegistry Post(MultipartFormData data){
			var request=(HttpWebRequest)WebRequest.Create(ServerUri+"aspect_items.xml");
			request.Timeout=UploadRequestTimeoutMilliseconds;
			request.ReadWriteTimeout=UploadReadWriteTimeoutMilliseconds;
			var postData=data.GetBytes();
			request.Method="POST";
			request.ContentType="multipart/form-data; boundary="+data.Boundary;
			request.ContentLength=postData.Length;
			using(var stream=request.GetRequestStream()){
				stream.Write(postData,0,postData.Length);
				stream.Flush();
				using(var resultStream=ToMemoryStream(request)){
					return DocumentRegistryReader.Read(resultStream);
				}
			}
		}
		
		/// <summary>
		/// Fetches a new id synchronously. The Guid constructor throws FormatException when the
		/// uuid text is not a Guid.
		/// </summary>
		public Guid CreateId(){
			var request=(HttpWebRequest)WebRequest.Create(ServerUri+"milerel_uuids/new.xml");
			request.Timeout=DownloadRequestTimeoutMilliseconds;
			request.ReadWriteTimeout=DownloadReadWriteTimeoutMilliseconds;
			using(var stream=ToMemoryStream(request)){
				using(var reader=new StreamReader(stream)){
					var document=new XmlDocument();
					document.Load(stream);
					// Accepts either root name, and falls back to "hash" when "milerel-uuid" is
					// absent.
					var milerelElement=document["milerel-uuid"]??document["hash"];
					var uuidElement=milerelElement["uuid"];
					return new Guid(uuidElement.InnerText);
				}
			}
		}
		/// <summary>
		/// timedOut is false when the operation finished first. In that case nothing happens, so
		/// only late requests are aborted.
		/// </summary>
		private static void TimeoutCallback(object state, bool timedOut){
			if(timedOut){
				var request = state as HttpWebRequest;
				if(request != null){
					request.Abort();
				}
			}
		}
		
		/// <summary>
		/// Carried as AsyncState through the Begin/End calls. It pairs a request with the
		/// continuation that receives its stream.
		/// </summary>
		private class RequestState {
			public HttpWebRequest Request;
			public Action<Stream,Exception> React;
		}
		
		/// <summary>
		/// Builds a multipart/form-data body in memory. Each part opens with "--" plus the
		/// boundary, and GetBytes adds the closing delimiter and freezes the body. For example,
		/// Append("name","abc") writes "--B\r\nContent-Disposition: form-data;
		/// name=\"name\"\r\n\r\nabc\r\n".
		/// </summary>
		private class MultipartFormData {
			public string Boundary { get; protected set; }
			private byte[] boundaryBinary;
			private MemoryStream stream;
			private Encoding encoding = Encoding.UTF8;
			private bool closed;
			
			public MultipartFormData(){
				stream=new MemoryStream();
				Boundary="!";
				boundaryBinary=new byte[]{45,45};
			}
			
			public MultipartFormData(string boundary) {
				stream=new MemoryStream();
				Boundary=boundary;
				// Each part's opening delimiter, cached as bytes and written by Bounds.
				boundaryBinary=encoding.GetBytes("--"+boundary);
			}
			private void Bounds(){
				stream.Write(boundaryBinary,0,boundaryBinary.Length);
			}
			/// <summary>
			/// Writes raw text without a boundary or headers. The caller must supply any multipart
			/// framing itself.
			/// </summary>
			public void Append(string text){
				if(closed)throw new InvalidOperationException("Already closed by GetBytes.");
				var bytes=encoding.GetBytes(text);
				stream.Write(bytes,0,bytes.Length);
			}
			/// <summary>
			/// Values are logged except for auth_token and any field ending in "password", such as
			/// old_password and new_password, which are shown as "***".
			/// </summary>
			public void Append(string name,string data,string fileName=null){
				if(closed)throw new InvalidOperationException("Already closed by GetBytes.");
				Log(string.Format("MultipartFormData.Append {0}={1}",name,name=="auth_token"||name.EndsWith("password")?"***":data));
				Bounds();
				// With a file name, the same header gains a filename attribute. The value follows
				// a blank line and is encoded as UTF-8 text.
				var bytes=encoding.GetBytes("\r\nContent-Disposition: form-data; name=\""+name+(string.IsNullOrEmpty(fileName)?"\"\r\n\r\n":"\"; filename=\""+fileName+"\"\r\n\r\n")+data+"\r\n");
				stream.Write(bytes,0,bytes.Length);
			}
			
			/// <summary>
			/// Sends a string as an octet-stream file part. Content-Length is the UTF-8 byte count,
			/// for example 2 for "é", not the character count.
			/// </summary>
			public void AppendAsBinary(string name,string data,string fileName="?"){
				if(closed)throw new InvalidOperationException("Already closed by GetBytes.");
				Bounds();
				var text=encoding.GetBytes(data);
				var head=encoding.GetBytes("\r\nContent-Disposition: form-data; name=\""+name+"\"; filename=\""+fileName+"\"\r\nContent-Type: application/octet-stream\r\nContent-Length: "+text.Length+"\r\nContent-Transfer-Encoding: binary\r\n\r\n");
				stream.Write(head,0,head.Length);
				stream.Write(text,0,text.Length);
				stream.WriteByte((byte)'\r');
				stream.WriteByte((byte)'\n');
			}
			/// <summary>
			/// A null or empty fileName is sent as "?". Content-Length is the array's length.
			/// </summary>
			public void Append(string name,byte[] data,string fileName){
				if(closed)throw new InvalidOperationException("Already closed by GetBytes.");
				Bounds();
				// Cf. http://www.ietf.org/rfc/rfc2388.txt
				var head=encoding.GetBytes("\r\nContent-Disposition: form-data; name=\""+name+"\""+(string.IsNullOrEmpty(fileName)?"; filename=\"?\"\r\n":"; filename=\""+fileName+"\"\r\n")+"Content-Type: application/octet-stream\r\nContent-Length: "+data.Length+"\r\nContent-Transfer-Encoding: binary\r\n\r\n");
				stream.Write(head,0,head.Length);
				stream.Write(data,0,data.Length);
				stream.WriteByte((byte)'\r');
				stream.WriteByte((byte)'\n');
			}
			
			/// <summary>
			/// The first call writes the closing "--B--\r\n" and sets closed. Later calls return
			/// the same bytes, and any Append after it throws.
			/// </summary>
			public byte[] GetBytes() {
				if(!closed){
					closed=true;
					Bounds();
					stream.WriteByte((byte)'-');
					stream.WriteByte((byte)'-');
					stream.WriteByte((byte)'\r');
					stream.WriteByte((byte)'\n');
				}
				stream.Flush();
				return stream.ToArray();
			}
		}
		
		/// <summary>
		/// Ordered key-value pairs for a query string. Null values are dropped and only the values
		/// are escaped. For example, Append("q","a b") then Append("n",3) gives "q=a%20b&amp;n=3".
		/// </summary>
		private class Query{
			readonly List<KeyValuePair<string,string>> pairs=new List<KeyValuePair<string, string>>();
			
			public void Append(string key,string value){
				if(value!=null){
					pairs.Add(new KeyValuePair<string, string>(key,value));
				}
			}
			/// <summary>
			/// Non-string values use their ToString text, so an int 3 becomes "3".
			/// </summary>
			public void Append(string key,object value){
				if(value!=null){
					pairs.Add(new KeyValuePair<string, string>(key,""+value));
				}
			}
			/// <summary>
			/// Lowercases the ToString text, so GroupPermission.Private becomes "private".
			/// </summary>
			public void AppendLower(string key,object value){
				if(value!=null){
					pairs.Add(new KeyValuePair<string, string>(key,(""+value).ToLower()));
				}
			}
			public override string ToString(){
				var result=new StringBuilder();
				for(int i=0;i<pairs.Count;i++){
					var pair=pairs[i];
					if(i>0){
						result.Append('&');
					}
					result.AppendFormat("{0}={1}",pair.Key,Uri.EscapeDataString(pair.Value));
				}
				// Without pairs this yields an empty string, which Request still places after "?".
				return ""+result;
			}
			
		}
		
		/// <summary>
		/// Users are written as an XML document with a UTF-8 declaration and sent as a users.xml
		/// file part, and the thumbnail as raw bytes. Each part is sent only when its argument is
		/// not null.
		/// </summary>
		public void SetUsers(List<User> users,byte[] thumbnail,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString());
			data.Append("auth_token",authenticationToken);
			if(users!=null){
				var document=new XmlDocument();
				document.AppendChild(document.CreateXmlDeclaration("1.0","UTF-8",null));
				new CbtxWriter().Write(document,users);
				var documentText=DocumentRegistryHelper.ToXmlString(document);
				Log(documentText);
				data.AppendAsBinary("users",documentText,"users.xml");
			}
			if(thumbnail!=null){
				data.Append("thumbnail",thumbnail,"?");
			}
			RequestPost(string.Format("users/states.xml"),data,(request,ex)=>ToResult(request,react,ex));
		}
		public void GetUsers(bool closet,bool avatars,React<List<User>> react){
			GetUsers("users.xml",closet,avatars,react);
		}
		public void GetUsers(Guid userId,bool closet,bool avatars,React<List<User>> react){
			GetUsers(string.Format("users/{0}.xml",userId),closet,avatars,react);
		}
		/// <summary>
		/// The flags go into a raw query string through ToLowerString. The answer is read by
		/// ToResultUsers, which expects a Users root.
		/// </summary>
		private void GetUsers(string url,bool closet,bool avatars,React<List<User>> react){
			var request=Request("GET",url,string.Format("closet={0}&avatars={1}",closet.ToLowerString(),avatars.ToLowerString()));
			ToStream(request,(stream,ex)=>{
				if(ex!=null){
					react(null,ex);
				}
				else{
					react(ToResultUsers(stream),ex);
				}
			});
		}
		
		/// <summary>
		/// Only arguments that are set are sent: status_code only when it has a value, and null
		/// message or errorCode are dropped by Query. sleep is always sent.
		/// </summary>
		public void Ping(int? statusCode,string message,string errorCode,int sleep,React<bool> react){
			var query=new Query();
			if(statusCode!=null)query.Append("status_code",statusCode.Value);
			query.Append("message",message);
			query.Append("errorCode",errorCode);
			query.Append("sleep",sleep);
			var request=Request("GET","/debug/ping.xml",query);
			ToResult(request,react);
		}
		/// <summary>
		/// The account name is inserted into the path unchanged. The answer is read as
		/// Result/Profile.
		/// </summary>
		public void GetProfile(string accountName,React<Profile> react){
			var request=Request("GET",string.Format("api/v1/profiles/{0}.xml",accountName));
			ToProfileResult(request,react);
		}
		/// <summary>
		/// Continuation shared by GetProfile and EditProfile. An exception from the upload step
		/// short-circuits, and otherwise the profile is read from Result/Profile.
		/// </summary>
		private void ToProfileResult(HttpWebRequest request,React<Profile> react,Exception ex=null){
			if(ex!=null){
				react(null,ex);
			}
			else{
				ToStream(request,(stream2,ex2)=>{
					if(ex2!=null){
						react(null,ex2);
					}
					else{
						XmlDocument document;
						var result=ToResult<Profile>(stream2,out document);
						var cobittoElement=document["Result"];
						result.Content=ReadProfile(cobittoElement["Profile"]);
						react(result,ex2);
					}	
				});
				
			}
		}
		
		/// <summary>
		/// Changes the password through a PUT with a multipart body and the old password taken from
		/// the stored credentials.
		/// </summary>
		public void EditPassword(string newPassword,React<bool> react){
			// The passwords go in the body, not in the URL that servers and proxies log.
			var data=new MultipartFormData(DateTime.Now.ToString());
			data.Append("auth_token",authenticationToken);
			if(password!=null)data.Append("old_password",password);
			if(newPassword!=null)data.Append("new_password",newPassword);
			// Passes method "PUT" to RequestPost with redirects off.
			RequestPost(string.Format("api/v1/tokens/{0}.xml",accountName),data,(request,ex)=>ToResult(request,(react2,ex2)=>{
				if(react2!=null && react2.Content){
					// Stored only after a confirmed change, so the next sign-in sends the password
					// the server now expects.
					password=newPassword;
				}
				react(react2,ex2);
			},ex),false,"PUT");
		}
		
		/// <summary>
		/// Only non-null fields are sent, so a null profile, email or thumbnail leaves that value
		/// out of the request.
		/// </summary>
		public void EditProfile(Profile profile,string email,byte[] thumbnail,React<Profile> react){
			var data=new MultipartFormData(DateTime.Now.ToString());
			data.Append("auth_token",authenticationToken);
			if(profile!=null){
				if(profile.Name!=null)data.Append("name",profile.Name);
				if(profile.AboutMe!=null)data.Append("about_me",profile.AboutMe);
			}
			if(email!=null) data.Append("email",email);
			if(thumbnail!=null){
				data.Append("thumbnail",thumbnail,"?");
			}
			RequestPost("api/v1/profiles.xml",data,(request,ex)=>ToProfileResult(request,react,ex));
		}
		/// <summary>
		/// Count only sizes the dictionary. Items without a Key are skipped, a duplicate key keeps
		/// its last value, and a key reported as not registered maps to null. A null element yields
		/// an empty dictionary.
		/// </summary>
		private static Dictionary<string,string> ReadKeyValues(XmlElement _items){
			var items=new Dictionary<string, string>(_items==null?0:_items.ReadInt32("Count",0));
			if(_items==null) return items;
			foreach(XmlElement _item in _items.GetElementsByTagName("Item")){
				var key=_item.ReadString("Key");
				var noKey=_item.ReadString("Error")=="This key is not registered.";
				if(key!=null){
					items[key]=noKey?null:_item.InnerText;
				}
			}
			return items;
		}
		/// <summary>
		/// DELETE with no key, answered with the remaining pairs in the same key-value format.
		/// </summary>
		public void ClearKeyValues(React<Dictionary<string,string>> react){
			var request=Request("DELETE","api/v1/key_values.xml");
			ToKeyValuesResult(request,react);
		}
		/// <summary>
		/// Keys are joined into one value by EncodeCsvLine. A null list omits the key parameter.
		/// </summary>
		public void RemoveKeyValues(List<string> keys,React<Dictionary<string,string>> react){
			var query=new Query();
			query.Append("key",keys==null?null:keys.EncodeCsvLine(true));
			var request=Request("DELETE","api/v1/key_values.xml",query,false);
			ToKeyValuesResult(request,react);
		}


		/// <summary>
		/// Shared continuation for key-value answers. Content stays null when the root element is
		/// not named Result.
		/// </summary>
		private void ToKeyValuesResult(HttpWebRequest request,React<Dictionary<string, string>> react,Exception ex=null){
			if(ex!=null){
				react(null,ex);
			}
			else{
				ToStream(request,(stream,ex2)=>{
					if(ex2!=null){
						react(null,ex2);
					}
					else{
						XmlDocument document;
						var result=ToResult<Dictionary<string, string>>(stream,out document);
						var cobittoElement=document["Result"];
						if(cobittoElement!=null)result.Content=ReadKeyValues(cobittoElement["Items"]);
						react(result,ex2);
					}	
				});
				
			}		
		}
		
		/// <summary>
		/// A null list leaves out the key parameter. Redirects are off for this request.
		/// </summary>
		public void GetKeyValues(List<string> keys,React<Dictionary<string,string>> react){
			var query=new Query();
			if(keys!=null) query.Append("key",keys.EncodeCsvLine(true));
			var request=Request("GET","api/v1/key_values.xml",query,false);
			ToKeyValuesResult(request,react);
		}
		
		/// <summary>
		/// Posts key and value in a multipart body together with the token.
		/// </summary>
		public void EditKeyValue(string key,string value,React<Dictionary<string,string>> react){
			var query=new Query();
			query.Append("key",key);
			query.Append("value",value);
			var data=new MultipartFormData(DateTime.Now.ToString());
			data.Append("auth_token",authenticationToken);
			data.Append("key",key);
			data.Append("value",value);
			RequestPost("api/v1/key_values.xml",data,
						(request,ex)=>
							ToKeyValuesResult(request,react,ex)
			);
		}
		/// <summary>
		/// The range text comes from Range.ToString("range"). The notifications are read from
		/// Result/Notifications.
		/// </summary>
		public void GetNotifications(Range range,React<List<Notification>> react){
			var request=Request("GET",string.Format("api/v1/notification/user_messages.xml"),range.ToString("range"));
			ToStream(request,(stream,ex)=>{
				if(ex!=null){
					react(null,ex);
				}
				else{
					XmlDocument document;
					var result=ToResult<List<Notification>>(stream,out document);
					var cobittoElement=document["Result"];
					result.Content=ReadNotifications(cobittoElement["Notifications"]);
					react(result,ex);
				}
			});
		}
		
		/// <summary>
		/// Returns null, not an empty list, when the element is absent. Count, defaulting to 4,
		/// only sets the initial capacity.
		/// </summary>
		public static List<Notification> ReadNotifications(XmlElement _notifications){
			if(_notifications==null) return null;
			var notifications=new List<Notification>(_notifications.ReadInt32("Count",4));
			foreach(XmlElement _notification in _notifications.GetElementsByTagName("Notification")){
				notifications.Add(ReadNotification(_notification));
			}
			return notifications;
		}
		public static Notification ReadNotification(XmlElement _notification){
			return new Notification(){
				Id=_notification.ReadGuid("Id"),
				Type=_notification.ReadString("Type"),
				Name=_notification.ReadString("Name"),
				Body=_notification.ReadString("Body"),
				Scene=_notification.ReadString("Scene"),
				LastUpdated=_notification.ReadDateTime("LastUpdated"),
			};
		}

		
		/// <summary>
		/// Status defaults to Connected when it is missing.
		/// </summary>
		public static Friend ReadFriend(XmlElement _friend){
			return new Friend(){
				User=ReadUser(_friend["User"]),
				Status=_friend.Read<FriendStatus>("Status",FriendStatus.Connected),
				Message=_friend.ReadString("Message")
			};
		}
		/// <summary>
		/// Returns an empty list for a missing element, unlike ReadNotifications.
		/// </summary>
		public static List<Friend> ReadFriendList(XmlElement _friends){
			var friends=new List<Friend>();
			if(_friends==null) return friends;
			foreach(XmlElement _it in _friends.GetElementsByTagName("Friend")){
				friends.Add(ReadFriend(_it));
			}
			return friends;
		}
		public static Friends ReadFriends(XmlElement _friends){
			return new Friends{
				Items=ReadFriendList(_friends)
			};
		}
		/// <summary>
		/// Looks for the state child, then its users child. The state element's Count sets the list
		/// capacity, and a missing state gives an empty list.
		/// </summary>
		public static List<User> ReadUsers(XmlElement _friends,string state,string users){
			var _connectedFriends=_friends[state];
			if(_connectedFriends==null) return new List<User>(0);
			return ReadUsers(_connectedFriends[users],_connectedFriends.ReadInt32("Count",0));
		}
		public static List<User> ReadUsers(XmlElement _users,int capacity){
			if(_users==null) return new List<User>(0);
			var users=new List<User>(capacity);
			foreach(XmlElement _user in _users.GetElementsByTagName("User")){
				users.Add(ReadUser(_user));
			}
			return users;
		}
		/// <summary>
		/// Returns null for a missing element. DisplayName prefers Name over DisplayName.
		/// </summary>
		public static User ReadUser(XmlElement _user){
			if(_user==null) return null;
			return new User(){
				AccountName=_user.ReadString("AccountName"),
				DisplayName=_user.ReadString("Name")??_user.ReadString("DisplayName"),
				Id=_user.ReadGuid("Id"),
				Thumbnail=_user.ReadString("Thumbnail"),
				Profile=ReadProfile(_user["Profile"]),
				Avatars=new CbtxReader().ReadAvatars(_user["Avatars"]),
			};
		}
		
		public static Account ReadAccount(XmlElement _account){
			if(_account==null) return null;
			return new Account(){
				Email=_account.ReadString("Email"),
			};
		}
		
		/// <summary>
		/// Returns null for a missing element. Images and Account are read the same way and stay
		/// null when absent.
		/// </summary>
		public static Profile ReadProfile(XmlElement _profile){
			if(_profile==null) return null;
			return new Profile(){
				Name=_profile.ReadString("Name"),
				Title=_profile.ReadString("Title"),
				AboutMe=_profile.ReadString("AboutMe"),
				Thumbnail=_profile.ReadString("Thumbnail"),
				Images=ReadImageLinks(_profile["Images"]),
				Account=ReadAccount(_profile["Account"]),
			};
		}

		/// <summary>
		/// Status is sent as its lowercased name, and the range as its ToString text.
		/// </summary>
		public void GetFriends(FriendStatus status,Range range,React<Friends> react){
			var request=Request("GET","api/v1/friends.xml",string.Format("status={0}&range={1}",status.ToString().ToLower(),range));
			ToFriends(request,react);
		}


		public void FindFriends(string name, FriendStatus status, Range range,React<Friends> react){
			// The name is escaped with EscapeDataString, while the status goes through
			// Helper.ToCsv.
			var request=Request("GET","api/v1/friends/search.xml",string.Format("name={0}&status={1}&range={2}",Uri.EscapeDataString(name),Helper.ToCsv(status),range));
			ToFriends(request,react);
		}
		/// <summary>
		/// Parsing sits inside a try, so a malformed answer reaches react as an exception directly
		/// instead of through ResponseStreamCallback's handlers.
		/// </summary>
		private void ToFriends(HttpWebRequest request,React<Friends> react){
			ToStream(request,(stream,ex)=>{
				if(ex!=null){
					react(null,ex);
				}
				else{
					try{
						XmlDocument document;
						var result=ToResult<Friends>(stream,out document);
						var cobittoElement=document["Result"];
						var friendsElement=cobittoElement["Friends"];
						result.Content=ReadFriends(friendsElement);
						react(result,ex);
					}catch(Exception ex2){
						react(null,ex2);
					}
				}	
			});
		}
		
		/// <summary>
		/// Sends the name as q to the plain friends list endpoint, escaped with EscapeUriString.
		/// </summary>
		[Obsolete]
		public void FindFriends(string name,React<Friends> react){
			var request=Request("GET","api/v1/friends.xml","q="+Uri.EscapeUriString(name));
			ToFriends(request,react);
		}
		
		/// <summary>
		/// The message body is optional and is sent only when it is not null.
		/// </summary>
		public void RequestFriend(string accountName,string body,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString());
			data.Append("auth_token",authenticationToken);
			data.Append("account_name",accountName);
			if(body!=null) data.Append("body",body);
			RequestPost(string.Format("api/v1/friends.xml"),data,
			            (request,ex)=>ToResult(request,react,ex));
		}
		
		/// <summary>
		/// POST with no body. The token rides in the query string added by Request.
		/// </summary>
		public IAsyncResult AcceptFriend(string accountName,React<bool> react){
			var request=Request("POST",string.Format("api/v1/friends/{0}/accept.xml",accountName));
			return ToResult(request,react);
		}
		public IAsyncResult BlockFriend(string accountName,React<bool> react){
			var request=Request("POST",string.Format("api/v1/friends/{0}/block.xml",accountName));
			return ToResult(request,react);
		}
		public IAsyncResult UnblockFriend(string accountName,React<bool> react){
			var request=Request("POST",string.Format("api/v1/friends/{0}/unblock.xml",accountName));
			return ToResult(request,react);
		}
		/// <summary>
		/// DELETE on the friend's path. The same Result check as the other friend calls applies.
		/// </summary>
		public IAsyncResult RemoveFriend(string accountName,React<bool> react){
			var request=Request("DELETE",string.Format("api/v1/friends/{0}.xml",accountName));
			return ToResult(request,react);
		}
		/// <summary>
		/// Multipart POST with the token and the account name, to the group's members path.
		/// </summary>
		public void AddGroupMember(Guid groupId,string accountName,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString(CultureInfo.InvariantCulture));
			data.Append("auth_token",authenticationToken);
			data.Append("account_name",accountName);
			RequestPost(string.Format("api/v1/groups/{0}/members.xml",groupId),data,
			            (request,ex)=>ToResult(request,react,ex));
		}
		/// <summary>
		/// Only the token is sent. The group id in the path says which group to apply to.
		/// </summary>
		public void ApplyGroupMember(Guid groupId,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString(CultureInfo.InvariantCulture));
			data.Append("auth_token",authenticationToken);
			RequestPost(string.Format("api/v1/groups/{0}/members/apply.xml",groupId),data,
			            (request,ex)=>ToResult(request,react,ex));
		}
		/// <summary>
		/// Accept, block and unblock put the account name in the path, and the body holds only the
		/// token.
		/// </summary>
		public void AcceptGroupMember(Guid groupId,string accountName,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString(CultureInfo.InvariantCulture));
			data.Append("auth_token",authenticationToken);
			RequestPost(string.Format("api/v1/groups/{0}/members/{1}/accept.xml",groupId,accountName),data,
			            (request,ex)=>ToResult(request,react,ex));
		}
		
		public void BlockGroupMember(Guid groupId,string accountName,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString(CultureInfo.InvariantCulture));
			data.Append("auth_token",authenticationToken);
			RequestPost(string.Format("api/v1/groups/{0}/members/{1}/block.xml",groupId,accountName),data,
			            (request,ex)=>ToResult(request,react,ex));
		}
		public void UnblockGroupMember(Guid groupId,string accountName,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString(CultureInfo.InvariantCulture));
			data.Append("auth_token",authenticationToken);
			RequestPost(string.Format("api/v1/groups/{0}/members/{1}/unblock.xml",groupId,accountName),data,
			            (request,ex)=>ToResult(request,react,ex));
		}

		/// <summary>
		/// Sends a direct message to one account, with recipient and body in the form.
		/// </summary>
		public void AddPairMessage(string accountName,string text,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString(CultureInfo.InvariantCulture));
			data.Append("auth_token",authenticationToken);
			data.Append("to",accountName);
			data.Append("body",text);
			RequestPost("api/v1/pair_messages.xml",data,
			            (request,ex)=>ToResult(request,react,ex));
		}
		/// <summary>
		/// Posts to a group's message list, with the text as body.
		/// </summary>
		public void AddGroupMessage(Guid groupId,string text,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString(CultureInfo.InvariantCulture));
			data.Append("auth_token",authenticationToken);
			data.Append("body",text);
			RequestPost(string.Format("api/v1/groups/{0}/messages.xml",groupId),data,
			            (request,ex)=>ToResult(request,react,ex));
		}
		
		/// <summary>
		/// The field names differ from AddPairMessage: account_name and text here.
		/// </summary>
		public void AddUserMessage(string text,string accountName,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString(CultureInfo.InvariantCulture));
			data.Append("auth_token",authenticationToken);
			data.Append("account_name",accountName);
			data.Append("text",text);
			RequestPost("api/v1/messages.xml",data,
			            (request,ex)=>ToResult(request,react,ex));
		}
		
		/// <summary>
		/// DELETE on one message path inside the group.
		/// </summary>
		public IAsyncResult RemoveGroupMessage(Guid groupId,Guid messageId,React<bool> react){
			var request=Request("DELETE",string.Format("api/v1/groups/{0}/messages/{1}.xml",groupId,messageId));
			return ToResult(request,react);
		}

		/// <summary>
		/// DELETE on the group's destroy_all path.
		/// </summary>
		public IAsyncResult ClearGroupMessages(Guid groupId,React<bool> react){
			var request=Request("DELETE",string.Format("api/v1/groups/{0}/messages/destroy_all.xml",groupId));
			return ToResult(request,react);
		}
		
		
		/// <summary>
		/// Permission is always sent as its lowercased name. The other fields are sent only when
		/// set, and the answer goes to the three-argument ToGroupResult.
		/// </summary>
		public void AddGroup(Group group,React<Group> react){
			var data=new MultipartFormData(DateTime.Now.ToString(CultureInfo.InvariantCulture));
			data.Append("auth_token",authenticationToken);
			
			if(group.Name!=null)data.Append("name",group.Name);
			if(group.About!=null)data.Append("about",group.About);
			if(group.Tags!=null)data.Append("tags",group.Tags.ToTrimmedCsv());
			data.Append("permission",group.Permission.ToString().ToLower());
			
			RequestPost("api/v1/groups.xml",data,
			            (request,ex)=>ToGroupResult(request,react,ex));
		}
		
		/// <summary>
		/// Two arguments select the other ToGroupResult overload, since C# prefers the candidate
		/// that needs no default parameter. Null name or about values are dropped by Query.
		/// </summary>
		public void EditGroup(Group group,React<Group> react){
			var query=new Query();
			query.Append("name",group.Name);
			query.Append("about",group.About);
			if(group.Tags!=null)query.Append("tags",group.Tags.ToTrimmedCsv());
			query.AppendLower("permission",group.Permission);
			if(group.Owner!=null) query.Append("owner",group.Owner.AccountName);
			var request=Request("PUT",string.Format("api/v1/groups/{0}.xml",group.Id),query);
			ToGroupResult(request,react);
		}
		
		/// <summary>
		/// Passes q inside the path text, so Request then adds a second "?" before auth_token.
		/// </summary>
		[Obsolete]
		public void FindGroups(string name,React<GroupRegistry> react){
			var request=Request("GET","api/v1/group.xml?q="+Uri.EscapeUriString(name));
			ToResultGroupRegistry(request,react);
		}
		/// <summary>
		/// Keyword ranking with q and range in a raw query string.
		/// </summary>
		public void FindGroups(string name,Range range,React<GroupRegistry> react){
			var request=Request("GET","api/v1/groups/rankings/keyword.xml",string.Format("q={0}&range={1}",Uri.EscapeUriString(name),range));
			ToResultGroupRegistry(request,react);
		}
		/// <summary>
		/// Tag search: the tag goes into the name parameter.
		/// </summary>
		public void FindGroupsByTags(string tag,Range range,React<GroupRegistry> react){
			var request=Request("GET","api/v1/groups/tags.xml",string.Format("name={0}&range={1}",Uri.EscapeUriString(tag),range));
			ToResultGroupRegistry(request,react);
		}
		/// <summary>
		/// FindHotGroups and FindLatestGroups differ only by path, and both take a range.
		/// </summary>
		public void FindHotGroups(Range range,React<GroupRegistry> react){
			var request=Request("GET","api/v1/groups/rankings/hot.xml",range.ToString("range"));
			ToResultGroupRegistry(request,react);
		}
		public void FindLatestGroups(Range range,React<GroupRegistry> react){
			var request=Request("GET","api/v1/groups/rankings/latest.xml",range.ToString("range"));
			ToResultGroupRegistry(request,react);
		}
		/// <summary>
		/// Checks the exception, not the stream, so an error body delivered with an exception gives
		/// react a null result.
		/// </summary>
		public void ToResultGroupRegistry(HttpWebRequest request,React<GroupRegistry> react){
			ToStream(request,(stream,ex)=>{
				if(ex!=null){
					react(null,ex);
				}
				else{
					react(ToResultGroupRegistry(stream),ex);
				}
			});
		}
		
		/// <summary>
		/// Reads the Group child of whatever the root is named. Parse errors reach react through
		/// the catch.
		/// </summary>
		public IAsyncResult GetGroupInfo(Guid groupId,React<Group> react){
			var request=Request("GET",string.Format("api/v1/groups/{0}.xml",groupId));
			return ToStream(request,(stream,ex)=>{
				if(ex!=null){
					react(null,ex);
				}
				else{
					try{
						XmlDocument document;
						var result=ToResult<Group>(stream,out document);
						result.Content=ReadGroup(document.DocumentElement["Group"]);
						react(result,ex);
					}catch(Exception ex2){
						react(null,ex2);
					}
				}			
			});
		}
		
		
		/// <summary>
		/// DELETE on the group path, judged by ToResult.
		/// </summary>
		public IAsyncResult RemoveGroup(Guid groupId,React<bool> react){
			var request=Request("DELETE",string.Format("api/v1/groups/{0}.xml",groupId));
			return ToResult(request,react);
		}
		
		/// <summary>
		/// Chosen only when an exception argument is passed, as in AddGroup. A failure from the
		/// upload step is reported without sending anything further.
		/// </summary>
		private IAsyncResult ToGroupResult(HttpWebRequest request,React<Group> react,Exception ex=null){
			if(ex!=null){
				react(null,ex);
				return null;
			}
			else{
				return ToStream(request,(stream,ex2)=>{
					if(ex2!=null){
						react(null,ex2);
					}
					else{
						XmlDocument document;
						var result=ToResult<Group>(stream,out document);
						var cobittoElement=document["Result"];
						result.Content=ReadGroup(cobittoElement["Group"]);
						react(result,ex2);
					}	
				});
			}			
		}

		/// <summary>
		/// Shared continuation for boolean calls. It parses whenever a body exists, so an error
		/// body's Message and Error decide Content, and any exception is passed along too.
		/// </summary>
		private IAsyncResult ToResult(HttpWebRequest request,React<bool> react,Exception ex=null){
			if(ex!=null){
				react(null,ex);
				return null;
			}
			else{
				return ToStream(request,(stream,ex2)=>{
					Log(string.Format("ToResult stream={0} ex2={1} react={2}",stream,ex2,react));
					if(stream==null){
						react(null,ex2);
					}
					else{
						var result=ToResult(stream);
						react(result,ex2);
					}	
				});
			}			
		}
		
		/// <summary>
		/// Any null or failed input ends early with react(null, ex).
		/// </summary>
		private IAsyncResult ToResetPasswordResult(HttpWebRequest request,React<bool> react,Exception ex=null){
			if(request==null || react==null || ex!=null){
				react(null,ex);
				return null;
			}
			else{
				Log("ToResetPasswordResult at 1");
				return ToStream(request,(stream,ex2)=>{
					try{
					Log(string.Format("ToResult stream={0} ex2={1} react={2}",stream,ex2,react));
					if(stream==null){
						react(null,ex2);
					}
					else{
						var result=new Result<bool>{Message="",Source=stream};
						var text=result.SourceAsString??"";
						// Success is judged only by the answer text containing "redirected". No
						// XML is parsed.
						result.Content=text.Contains("redirected");
						react(result,ex2);
					}	
					}catch(Exception ex3){
						Log("ToResetPasswordResult ex3");
						react(null,ex3);
					}
				});
			}			
		}

		/// <summary>
		/// Reads Message and Error from the root, then the groups and folders under Result.
		/// </summary>
		private static Result<GroupRegistry> ToResultGroupRegistry(Stream stream){
			XmlDocument document;
			var result=ToResult<GroupRegistry>(stream,out document);
			result.Content=CreateGroupRegistryFromDocument(document);
			return result;
		}
		private static Result<List<User>> ToResultUsers(Stream stream){
			XmlDocument document;
			var result=ToVoidResult<List<User>>(stream,out document);
			var cobittoElement=document["Users"];
			// The capacity of 1 only sizes the list at first. Every User element below the Users
			// root is still read.
			result.Content=ReadUsers(cobittoElement,1);
			return result;
		}
		/// <summary>
		/// For answers whose root has no Message or Error. Only Source is set.
		/// </summary>
		private static Result<T> ToVoidResult<T>(Stream stream,out XmlDocument document){
			document=new XmlDocument();
			document.Load(stream);
			return new Result<T>{
				Source=stream
			};
		}
		/// <summary>
		/// The root must have a Message child, or this throws a NullReferenceException. Error stays
		/// null when absent. Source is the same stream, now read to its end by Load.
		/// </summary>
		private static Result<T> ToResult<T>(Stream stream,out XmlDocument document){
			document=new XmlDocument();
			document.Load(stream);
			var cobittoElement=document.DocumentElement;
			return new Result<T>{
				Message=cobittoElement["Message"].InnerText,
				Error=ReadError(cobittoElement["Error"]),
				Source=stream
			};
		}
		
		/// <summary>
		/// Returns null when there is no Error element, which is what the boolean success check
		/// relies on.
		/// </summary>
		public static Error ReadError(XmlElement _error){
			if(_error==null) return null;
			return new Error{
				Code=_error.ReadString("Code"),
				Reference=_error.ReadString("Reference"),
			};
		}
		/// <summary>
		/// Content is true only with no Error and the Success message code that Result reports.
		/// </summary>
		private static Result<bool> ToResult(Stream stream){
			XmlDocument document;
			var result=ToResult<bool>(stream,out document);
			result.Content=result.Error==null && result.MessageCode==MessageCode.Success;
			return result;
		}
		
		/// <summary>
		/// The name goes into the query string unescaped.
		/// </summary>
		[Obsolete]
		public void RenameGroup(Guid groupId,string name,React<bool> react){
			var request=Request("PUT",string.Format("api/v1/groups/{0}.xml",groupId),string.Format("name={0}",name));
			ToResult(request,react);
		}
		/// <summary>
		/// Returns null for a missing element, and missing fields fall back to the defaults shown.
		/// Members are collected from every Member element below the group, at any depth.
		/// </summary>
		public static Group ReadGroup(XmlElement _group){
			if(_group==null) return null;
			return new Group(){
				Id=_group.ReadGuid("Id"),
				Name=_group.ReadString("Name"),
				Number=_group.ReadString("Number"),
				MemberStatus=_group.Read<MemberStatus>("MemberStatus",MemberStatus.NotJoined),
				JoinedMemberCount=_group.ReadInt32("JoinedMemberCount",0),
				About=_group.ReadString("About"),
				Tags=_group.ReadStringsFromCsv("Tags"),
				IsOwner=_group.ReadBoolean("IsOwner",false),
				Permission=_group.Read<GroupPermission>("Permission",GroupPermission.Private),
				Owner=ReadMember(_group["Owner"]),
				Members=ReadMembers(_group),
				Friends=ReadFriends(_group),
				Message=ReadMessage(_group["Message"])
			};
		}
		/// <summary>
		/// No null check here: every caller passes an element found by a tag search.
		/// </summary>
		public static Folder ReadFolder(XmlElement _folder){
			return new Folder{
				Id=_folder.ReadGuid("Id"),
				Name=_folder.ReadString("Name"),
				Query=_folder.ReadString("Query"),
				Tags=_folder.ReadStringsFromCsv("Tags"),
			};
		}
		
		/// <summary>
		/// The root must be named Result. Groups are read from the Groups element, or from Forums
		/// when it is absent, and both Group and Folder entries are collected from it.
		/// </summary>
		public static GroupRegistry CreateGroupRegistryFromDocument(XmlDocument document){
			var cobittoElement=document["Result"];
			var result=new GroupRegistry{
				Message=cobittoElement.ReadString("Message"),
				Groups=new List<Group>(),
			};
			var _groups=cobittoElement["Groups"]??cobittoElement["Forums"];
			if(_groups!=null){
				foreach(XmlElement _group in _groups.GetElementsByTagName("Group")){
					result.Groups.Add(ReadGroup(_group));
				}
				foreach(XmlElement _folder in _groups.GetElementsByTagName("Folder")){
					result.Folders.Add(ReadFolder(_folder));
				}
			}
			return result;
		}
		/// <summary>
		/// Loads a whole stream and reads it as a group registry. No Message or Error checks are
		/// made.
		/// </summary>
		public static GroupRegistry CreateGroupRegistryFromXmlStream(Stream stream){
			var document=new XmlDocument();
			document.Load(stream);
			return CreateGroupRegistryFromDocument(document);
		}
		
		/// <summary>
		/// Range filtering is optional: the overload below sends no range.
		/// </summary>
		public void GetGroups(Range range,React<GroupRegistry> react){
			var request=Request("GET","api/v1/groups.xml",range.ToString("range"));
			ToStream(request,(stream,ex)=>{
				if(stream==null){
					react(null,ex);
				}
				else{
					react(ToResultGroupRegistry(stream),ex);
				}
			});
		}
		public void GetGroups(React<GroupRegistry> react){
			var request=Request("GET","api/v1/groups.xml");
			ToStream(request,(stream,ex)=>{
				if(stream==null){
					react(null,ex);
				}
				else{
					react(ToResultGroupRegistry(stream),ex);
				}
			});
		}
		/// <summary>
		/// Returns null for a missing element. The statuses default to NotJoined and None.
		/// </summary>
		private static Member ReadMember(XmlElement element){
			if(element==null) return null;
			return new Member{
				Id=element.ReadGuid("Id"),
				User=ReadUser(element["User"]),
				MemberStatus=element.Read<MemberStatus>("MemberStatus",MemberStatus.NotJoined),
				FriendStatus=element.Read<FriendStatus>("FriendStatus",FriendStatus.None),
			};
		}
		/// <summary>
		/// An empty list comes back when the element holds no Member descendants.
		/// </summary>
		private static List<Member> ReadMembers(XmlElement element){
			var _members=element.GetElementsByTagName("Member");
			if(_members==null) return null;
			var members=new List<Member>();
			foreach(XmlElement _member in _members){
				members.Add(ReadMember(_member));
			}
			return members;
		}
		
		public void GetGroupMemberCandidatesFromFriends(Guid groupId,Range range,React<Group> react){
			var request=Request("GET",string.Format("api/v1/groups/{0}/member_candidates/from_friends.xml",groupId),range.ToString("range"));
			ToGroupResult(request,react);
		}
		/// <summary>
		/// Picked by calls with two arguments. It checks the exception, not the stream, and has no
		/// try, so a parse error reaches react through ResponseStreamCallback's last handler.
		/// </summary>
		private void ToGroupResult(HttpWebRequest request,React<Group> react){
			ToStream(request,(stream,ex)=>{
				if(ex!=null){
					react(null,ex);
				}
				else{
					XmlDocument document;
					var result=ToResult<Group>(stream,out document);
					var cobittoElement=document["Result"];
					result.Content=ReadGroup(cobittoElement["Group"]);
					react(result,ex);
				}			
			});
		}
		
		/// <summary>
		/// Status is sent lowercased together with the range.
		/// </summary>
		public void GetGroupMembers(Guid groupId,MemberStatus status,Range range,React<Group> react){
			var request=Request("GET",string.Format("api/v1/groups/{0}/members.xml",groupId),string.Format("status={0}&range={1}",status.ToString().ToLower(),range));
			ToGroupResult(request,react);
		}
		
		[Obsolete]
		public void GetInvitedGroupMembers(Guid groupId,React<List<Guid>> react){
			var request=Request("GET",string.Format("api/v1/groups/{0}/members.xml?type=invited",groupId));
			ToStream(request,(stream,ex)=>{
				react(null,ex);
			});
		}
		/// <summary>
		/// Same endpoint and fields as AddGroupMember.
		/// </summary>
		[Obsolete]
		public void InviteGroupMember(Guid groupId,string accountName,React<bool> react){
			var data=new MultipartFormData(DateTime.Now.ToString());
			data.Append("auth_token",authenticationToken);
			data.Append("account_name",accountName);
			RequestPost(string.Format("api/v1/groups/{0}/members.xml",groupId),data,(request,ex)=>ToResult(request,react,ex));
		}
		
		/// <summary>
		/// DELETE on the member's path.
		/// </summary>
		public void RemoveGroupMember(Guid groupId,string accountName,React<bool> react){
			var request=Request("DELETE",string.Format("api/v1/groups/{0}/members/{1}.xml",groupId,accountName));
			ToResult(request,react);
		}
		/// <summary>
		/// Body is required: a missing Body element throws. The account falls back from
		/// UserAccountName to AccountName, and the image size defaults to zero.
		/// </summary>
		private static Message ReadMessage(XmlElement _message){
			if(_message==null) return null;
			return new Message{Id=_message.ReadGuid("Id"),
				AccountName=_message.ReadString("UserAccountName")??_message.ReadString("AccountName"),
				UserName=_message.ReadString("UserName"),
				UserImage=new ImageLink{Link=_message.ReadString("UserImage"),DisplaySize=_message.ReadVector2("UserImageSize",UnityEngine.Vector2.zero)},
				LastUpdated=_message.ReadDateTime("LastUpdated"),
				Body=_message["Body"].InnerText,
				Images=ReadImageLinks(_message["Images"])
			};
		}
		/// <summary>
		/// Returns null for a missing element. Every Image descendant is read.
		/// </summary>
		private static List<ImageLink> ReadImageLinks(XmlElement _images){
			if(_images==null)return null;
			var result=new List<ImageLink>();
			foreach(XmlElement _it in _images.GetElementsByTagName("Image")){
				result.Add(ReadImageLink(_it));
			}
			return result;
		}
		private static ImageLink ReadImageLink(XmlElement _image){
			if(_image==null) return null;
			// The link is the Path child when present, otherwise the element's own text.
			return new ImageLink(){Link=_image.ReadString("Path")??_image.InnerText,
				Name=_image.ReadString("Name"),DisplaySize=_image.ReadVector2("DisplaySize",UnityEngine.Vector2.zero)
			};
		}
		/// <summary>
		/// Returns null when there is no element. Count, defaulting to 4, only sets the initial
		/// capacity.
		/// </summary>
		private static List<Message> ReadMessages(XmlElement _messages){
			if(_messages==null) return null;
			var messages=new List<Message>(_messages.ReadInt32("Count",4));
			foreach(XmlElement _message in _messages.GetElementsByTagName("Message")){
				messages.Add(ReadMessage(_message));
			}
			return messages;
		}
		
		/// <summary>
		/// Messages are read from Result/Group/Messages. Content stays null when the answer has no
		/// Group.
		/// </summary>
		public void ToResultMessages(HttpWebRequest request,React<List<Message>> react){
			ToStream(request,(stream,ex)=>{
				if(ex!=null){
					react(null,ex);
				}
				else{
					XmlDocument document;
					var result=ToResult<List<Message>>(stream,out document);
					var cobittoElement=document["Result"];
					var groupElement=cobittoElement["Group"];
					if(groupElement!=null){
						var messagesElement=groupElement["Messages"];
						result.Content=ReadMessages(messagesElement);
					}
					react(result,ex);
				}	
			});
		}
		/// <summary>
		/// The overload below adds a range. Otherwise both send the same request.
		/// </summary>
		public void GetGroupMessages(Guid groupId,React<List<Message>> react){
			var request=Request("GET",string.Format("api/v1/groups/{0}/messages.xml",groupId));
			ToResultMessages(request,react);
		}
		public void GetGroupMessages(Guid groupId,Range range,React<List<Message>> react){
			var request=Request("GET",string.Format("api/v1/groups/{0}/messages.xml",groupId),range.ToString("range"));
			ToResultMessages(request,react);
		}

		/// <summary>
		/// Compiled in only while UNITY_3_4 is defined, as it is at the top of this file.
		/// GetLeftPart(UriPartial.Path) drops the query, so the auth token is not logged.
		/// </summary>
		[System.Diagnostics.Conditional("UNITY_3_4")]
		private void LogUri(HttpWebRequest request){
			Log(string.Format("{0} {1}",request.Method,request.RequestUri.GetLeftPart(UriPartial.Path)));
		}
		
		
		/// <summary>
		/// Sets no timeouts, so the synchronous defaults apply and redirects stay allowed. For
		/// example, "api/v1/groups.xml" gives ServerUri + "api/v1/groups.xml?auth_token=T".
		/// </summary>
		private HttpWebRequest Request(string method,string path){
			var uri=ServerUri+path+"?auth_token="+authenticationToken;
			var request=(HttpWebRequest)WebRequest.Create(uri);
			request.Method=method;
			LogUri(request);
			return request;
		}

		/// <summary>
		/// The query must already be encoded. For example, "closet=true&amp;avatars=false" gives
		/// "...?closet=true&amp;avatars=false&amp;auth_token=T", and an empty query gives
		/// "?&amp;auth_token=T". Redirects are off unless asked for.
		/// </summary>
		private HttpWebRequest Request(string method,string path,string query,bool allowAutoRedirect=false){
			var uri=ServerUri+path+"?"+query+"&auth_token="+authenticationToken;
			var request=(HttpWebRequest)WebRequest.Create(uri);
			request.Method=method;
			request.Timeout=DownloadRequestTimeoutMilliseconds;
			request.ReadWriteTimeout=DownloadReadWriteTimeoutMilliseconds;
			request.AllowAutoRedirect=allowAutoRedirect;
			LogUri(request);
			return request;
		}

		/// <summary>
		/// Escapes the values through Query.ToString and then follows the string overload.
		/// </summary>
		private HttpWebRequest Request(string method,string path,Query query,bool allowAutoRedirect=false){
			return Request(method,path,query.ToString(),allowAutoRedirect);
		}
		
		/// <summary>
		/// Closes the form and measures it before the stream opens, because ContentLength must be
		/// set first. The continuation writes and closes the body, then hands the request to react,
		/// which usually starts reading the answer. Every failure reaches react with a null
		/// request.
		/// </summary>
		private void RequestPost(string path,MultipartFormData data,Action<HttpWebRequest,Exception> react,
		                         bool allowAutoRedirect=false,string method="POST"){
			var request=(HttpWebRequest)WebRequest.Create(ServerUri+path);
			request.Timeout=UploadRequestTimeoutMilliseconds;
			request.ReadWriteTimeout=UploadReadWriteTimeoutMilliseconds;
			var postData=data.GetBytes();
			request.Method=method;
			request.ContentType="multipart/form-data; boundary="+data.Boundary;
			request.ContentLength=postData.Length;
			request.AllowAutoRedirect=allowAutoRedirect;
			try{
				request.BeginGetRequestStream(RequestStreamCallback,new RequestState(){
					Request=request,
					React=(outputStream,ex)=>{
						if(ex!=null){
							Log("RequestPost ex");
							Log(ex);
							react(null,ex);
						}
						else{
							try{
								outputStream.Write(postData,0,postData.Length);
								// The body must be complete before the answer is requested.
								// RequestStreamCallback's later dispose is then a repeat close.
								outputStream.Close();
								LogUri(request);
								react(request,null);
							}catch(Exception ex2){
								Log("RequestPost ex2");
								Log(ex2);
								react(null,ex2);
							}
						}			
					}
				});
			}catch(Exception ex){
				// A failure raised by BeginGetRequestStream is reported on the caller's thread.
				react(null,ex);
			}
		}
	}
}

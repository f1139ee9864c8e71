using System;
using System.IO;
using System.Net;
using System.Text;


namespace QuavaVik
{
    public class HttpPost
    {
        /// <summary>
        /// The numbers are set explicitly so Failed stays 0 and NotAttempted stays 2 wherever the
        /// value is stored or compared as a number.
        /// </summary>
        public enum SuccessfulPost
        {
            Failed = 0,
            Success = 1,
            NotAttempted = 2
        }

        private string m_uri;          // The address to which the xml is being sent
        private string m_postresponse; // The response returned by the post
        private string m_postparam;    // xml to send
        private string m_posterror;    // error resulting from the post attempt
        private SuccessfulPost m_succesful; // Result of the posting attempt

        public string Uri
        {
            set { m_uri = value; }
            get { return m_uri; }
        }

        public string PostResponse
        {
            set { m_postresponse = value; }
            get { return m_postresponse; }
        }

        public string PostParam
        {
            set { m_postparam = value; }
            get { return m_postparam; }
        }

        public string PostError
        {
            set { m_posterror = value; }
            get { return m_posterror; }
        }

        public SuccessfulPost PostSuccessful
        {
            set { m_succesful = value; }
            get { return m_succesful; }
        }

        public HttpPost()
        {
            // A new object reports NotAttempted until Post has run.
            m_succesful = SuccessfulPost.NotAttempted;
        }

        public HttpPost( string uri, string par )
        {
            Uri = uri;
            PostParam = par;
            m_succesful = SuccessfulPost.NotAttempted;
        }

        public void Post()
        {
            // Each Post reports only its own result and reply, whatever an earlier one left.
            PostSuccessful = SuccessfulPost.NotAttempted;
            PostResponse = null;
            //Create a web request to the given address.
            WebRequest objRequest = System.Net.HttpWebRequest.Create(Uri);

            //Set some properties of the Post method.
            objRequest.ContentType = "text/xml; charset=utf-8";
            // Timeout is in milliseconds and applies both to GetRequestStream and to GetResponse
            // below.
            objRequest.Timeout = 8000;  // transmitt waits up to 8 seconds for a response
            objRequest.Method = "POST";
            // Create POST data and convert it to a byte array.
            byte[] byteArray = Encoding.UTF8.GetBytes(PostParam);

            Stream writeStream = null;
            // ContentLength must be set before GetRequestStream, and it counts bytes of the UTF-8
            // encoding, not characters.
            try
            {
                // Set the ContentLength property of the WebRequest.
                objRequest.ContentLength = byteArray.Length;
                // Get the request stream.
                writeStream = objRequest.GetRequestStream( );
                // Write the data to the request stream.
                if( writeStream == null )
                    throw new Exception("No longer connected.");
                writeStream.Write( byteArray, 0, byteArray.Length );
            }
            catch( WebException e )
            {
                PostError = "HttpPost: Request error: " + e.Message;
                PostSuccessful = SuccessfulPost.Failed;
            }
            finally
            {
                // The request stream has to be closed before GetResponse is called, because
                // closing it completes the body that the server waits for.
                if( writeStream != null )
                    writeStream.Close( );
            }
            
            // Only a WebException while writing is turned into Failed here; any other exception
            // thrown while writing leaves this method without a result being recorded.
            if( PostSuccessful != SuccessfulPost.Failed )
            { // The Post succeeded, let's see what stuff our Post generated.
                WebResponse objResponse = null;
                try
                {
                    // Get the response.
                    objResponse = objRequest.GetResponse();
                    // If the response is empty clear the stored response.
                    if( objResponse == null )
                        PostResponse = null;
                    // Open data stream.
                    StreamReader objStreamReader = new StreamReader( objResponse.GetResponseStream( ) );
                    // Store the response text.
                    PostResponse = objStreamReader.ReadToEnd( );
                    objStreamReader.Close( );
                    // Success is set only after the whole reply has been read, so a read that
                    // throws part way ends as Failed.
                    PostSuccessful = SuccessfulPost.Success;
                }
                catch( ProtocolViolationException re )
                {
                    PostError = "HttpPost: Request error: " + re.Message;
                    PostSuccessful = SuccessfulPost.Failed;
                }
                catch( WebException e )
                {
                    PostError = "HttpPost: Request error: " + e.Message;
                    PostSuccessful = SuccessfulPost.Failed;
                }
                catch( SystemException e )
                {
                    PostError = "HttpPost: Request error: " + e.Message;
                    PostSuccessful = SuccessfulPost.Failed;
                }
                finally
                {
                    // Closing the response hands its connection back, read or not; an open one
                    // holds one of the two connections allowed per host, and the third post would
                    // time out.
                    if( objResponse != null )
                        objResponse.Close( );
                }
                // On failure the stored reply is cleared so a caller never reads text left over
                // from an earlier Post as if it were this one's reply.
                if( PostSuccessful == SuccessfulPost.Failed )
                {  // Post response something other than XML or screwed up
                    m_postresponse = null;
                    PostSuccessful = SuccessfulPost.Failed;
                }
                else
                    PostSuccessful = SuccessfulPost.Success;
                
            }
        }
    }
}

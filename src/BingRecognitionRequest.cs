/*
 * Streams recorded audio to a speech-recognition web endpoint and turns the reply into a pending
 * phrase. The constructor builds a chunked POST request that carries a fresh request id and the
 * configured language. QueueAudioChunk appends audio, and SendAudioAsync drains those chunks into
 * the request body until cancellation_ is requested and the buffer is empty. SendAudioAsync then
 * reads the whole JSON reply, deserializes it and hands DisplayText to the phrase processor. The
 * RecordingSession flags mark the sending and receiving phases, and the request disposes itself
 * when done.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using Jaldenex.WPF;
using Newtonsoft.Json;

internal class BingRecognitionRequest : SpeechRequestBase {
    //-----------------------------------------------------------------------------------------------------------------
    public const string RecognitionUrlTemplate = "https://speech.platform.bing.com/speech/recognition/interactive/cognitiveservices/v1?language={1}&format=simple&requestid={0}";

    /// <summary>
    /// Returns a new GUID on each call, so every request carries its own id.
    /// </summary>
    public static string NewRequestId() {
        return Guid.NewGuid().ToString();
    }



    //-----------------------------------------------------------------------------------------------------------------
    private readonly RecordingSession commandInfo_;

    /// <summary>
    /// Polling interval used while the buffer is empty and cancellation has not been requested.
    /// </summary>
    private readonly TimeSpan timerDelay_ = TimeSpan.FromMilliseconds(10);

    /// <summary>
    /// Holds chunks in arrival order; the sender always takes index 0, so audio is sent in the
    /// order it was queued.
    /// </summary>
    private readonly List<byte[]> dataBuffer_ = [];


//====================================================================================================================
    public BingRecognitionRequest(RecordingSession commandInfo) {
        commandInfo_ = commandInfo;

        // Create new request
        var request = WebRequestEx.Create(string.Format(BingRecognitionRequest.RecognitionUrlTemplate, BingRecognitionRequest.NewRequestId(), AppBootstrap.SettingsRoot.Recognition.BingRecognitionLanguage), "POST", 10000);

        request.Accept = "application/json, text/javascript, */*; q=0.01";
        request.ProtocolVersion = HttpVersion.Version11;
        request.Host = "speech.platform.bing.com";
        // Declares PCM WAV audio, giving "samplerate=16000" in the header value.
        request.ContentType = @"audio/wav; codec=""audio/pcm""; samplerate=" + 16000;
        // Chunked sending lets the body be written while audio keeps arriving, without knowing its
        // total length up front.
        request.SendChunked = true;
        request.Headers["X-Search-AppId"] = "YOUR_APP_ID" + SpeechTokenService.GetToken();

        this.request_ = request;
    }



    //-----------------------------------------------------------------------------------------------------------------
    public async Task SendAudioAsync() {
        try {
            try {
                this.commandInfo_.IsSendingData = true;

                using (var requestStream = this.request_.GetRequestStream()) {
                    // The loop exits only when cancellation is requested and the buffer is empty.
                    // For example, if cancellation comes with three chunks queued, those three are
                    // still written before the loop ends.
                    while (!this.cancellation_.IsCancellationRequested || this.dataBuffer_.Count > 0) {
                        if (this.dataBuffer_.Count > 0) {
                            var chunk = this.dataBuffer_[0];
                            this.dataBuffer_.RemoveAt(0);
                            await requestStream.WriteAsync(chunk, 0, chunk.Length);
                        }
                        else {
                            await Task.Delay(this.timerDelay_);
                        }
                    }

                    // The flush and the disposal of the request stream end the body; only after
                    // that is the response requested.
                    requestStream.Flush();
                }

                this.commandInfo_.IsSendingData = false;
                this.commandInfo_.IsReceivingData = true;

                // GetResponse blocks this thread until the endpoint answers or the request fails.
                using (var responseStream = this.request_.GetResponse().GetResponseStream()) {
                    // Read to the end, so a long reply or one split over several packets arrives whole.
                    string result = new System.IO.StreamReader(responseStream, Encoding.UTF8).ReadToEnd();
                    this.commandInfo_.Log(result, NotificationType.Info, LogLevel.Extended);
                    // Only the opted-in properties are filled; DisplayText becomes the phrase
                    // text.
                    RecognitionResponse2 recognized = JsonConvert.DeserializeObject<RecognitionResponse2>(result);
                    AppBootstrap.PhraseProcessor.Save(new PendingPhrase(recognized.DisplayText, true, this.commandInfo_));
                }
            }
            catch (TaskCanceledException) {
            }
            catch (ObjectDisposedException) {
            }
            catch (WebException ex) {
                // A cancelled request or a closed connection counts as a normal end of the session
                // and is not logged.
                if (ex.Status != WebExceptionStatus.RequestCanceled && ex.Status != WebExceptionStatus.ConnectionClosed) {
                    this.commandInfo_.Log(ex, LogLevel.Extended);
                }
            }
            catch (Exception error) {
                this.commandInfo_.Log(error, LogLevel.Extended);
            }
        }
        finally {
            // The finally clears both flags whatever happened above, so the session never stays
            // marked as sending or receiving.
            this.commandInfo_.IsSendingData = false;
            this.commandInfo_.IsReceivingData = false;
        }

        // Runs after the flags are cleared, once sending and reading have finished or failed.
        this.Dispose();
    }



    //-----------------------------------------------------------------------------------------------------------------
    public void QueueAudioChunk(byte[] data) {
        // Appends to the end of the buffer; the chunk is sent on a later pass of the
        // SendAudioAsync loop.
        dataBuffer_.Add(data);
    }



    //-----------------------------------------------------------------------------------------------------------------
    public override void Dispose() {
        // Drops any chunks not yet sent before the inherited cleanup runs.
        dataBuffer_.Clear();
        base.Dispose();
    }
}

/*
 * Delivers a host reply to a pending JavaScript promise by running script in the page. When the
 * EventsHostObjectStub script runs in the page, it installs window.MessageDispatcherInterface.
 * That object stores resolve and reject functions under numeric string ids and passes the ids to
 * window.EventsHostObject. On the C# side, a WV2JavascriptCall holds those two ids. Each Respond
 * method queues one script that invokes a callback with a value, then a second that deletes both
 * ids. Each instance should be answered once, since its ids no longer exist after the first reply.
 */
using System;
using System.Web;

using Autodesk.Inventor.WebBrowser;

namespace Autodesk.Inventor.WebBrowserWV2
{
    internal class WV2JavascriptCall : IJavascriptCall
    {
        public WV2JavascriptCall(WV2BrowserProvider provider, string resolveId, string rejectId)
        {
            _browser = provider;
            _resolveId = resolveId;
            _rejectId = rejectId;
        }

        public bool RespondCommandSuccess()
        {
            // A command success resolves the promise with the literal true. RespondFailed calls
            // the reject function with false instead.
            string js = string.Format(_JSTemplate_InvokeCallback, _resolveId, "true");
            _browser.ExecuteScriptAsync(js);
            // Both ids are removed so the page's mapping does not keep the promise functions. A
            // later reply with the same ids finds no callback, and invokeCallback does nothing.
            _Dispose();
            return true;
        }

        public bool RespondFailed()
        {
            string js = string.Format(_JSTemplate_InvokeCallback, _rejectId, "false");
            _browser.ExecuteScriptAsync(js);
            _Dispose();
            return true;
        }

        public bool RespondQuery(string response)
        {
            // Query results always go to the resolve id through the static InvokeCallback
            // overloads. A failed query must use RespondFailed.
            InvokeCallback(_browser, _resolveId, response);
            _Dispose();
            return true;
        }

        public bool RespondQuery(bool response)
        {
            InvokeCallback(_browser, _resolveId, response);
            _Dispose();
            return true;
        }

        public bool RespondQuery(int response)
        {
            InvokeCallback(_browser, _resolveId, response);
            _Dispose();
            return true;
        }

        private void _Dispose()
        {
            string js = string.Format(_JSTemplate_RemoveCallbacks, _resolveId, _rejectId);
            _browser.ExecuteScriptAsync(js);
        }

        private WV2BrowserProvider _browser;
        private string _resolveId;
        private string _rejectId;

        /// <summary>
        /// Ids are placed inside single-quoted JS strings. Example: ids "3" and "4" give
        /// "window.MessageDispatcherInterface.removeCallbacks('3', '4');".
        /// </summary>
        private static string _JSTemplate_RemoveCallbacks = "window.MessageDispatcherInterface.removeCallbacks('{0}', '{1}');";
        /// <summary>
        /// {1} is inserted as raw JS, so callers must pass a finished literal: true/false, an
        /// integer, or a quoted, escaped string.
        /// </summary>
        private static string _JSTemplate_InvokeCallback = "window.MessageDispatcherInterface.invokeCallback('{0}', {1})";

        public static void InvokeCallback(WV2BrowserProvider browser, string callbackId, string value)
        {
            // HttpUtility.JavaScriptStringEncode escapes quotes, backslashes and control
            // characters, so the value stays one JS string literal. Example: id "5" and value "ok"
            // give "invokeCallback('5', 'ok')".
            string js = string.Format(_JSTemplate_InvokeCallback, callbackId, string.Format("'{0}'", HttpUtility.JavaScriptStringEncode(value)));
            browser.ExecuteScriptAsync(js);
        }

        public static void InvokeCallback(WV2BrowserProvider browser, string callbackId, bool value)
        {
            string js = string.Format(_JSTemplate_InvokeCallback, callbackId, value ? "true" : "false");
            browser.ExecuteScriptAsync(js);
        }

        public static void InvokeCallback(WV2BrowserProvider browser, string callbackId, int value)
        {
            // Example: id "7" and value -5 give
            // "window.MessageDispatcherInterface.invokeCallback('7', -5)".
            string js = string.Format(_JSTemplate_InvokeCallback, callbackId, value.ToString());
            browser.ExecuteScriptAsync(js);
        }


        /// <summary>
        /// Page-side half of the protocol. CallbackEncoder hands out ids "1", "2", "3" and so on,
        /// one per stored function. executeCommandAsync and executeQueryAsync store resolve and
        /// reject and pass both ids, the name and the JSON text to window.EventsHostObject.
        /// executeCommand and executeQuery store nothing and return the host's result directly.
        /// sendCallback stores one function and reports its id under a name through
        /// onNotifyCallback. invokeCallback ignores ids it does not know, and removeCallbacks
        /// deletes by id.
        /// </summary>
        public const string EventsHostObjectStub =
            @"
            // JavaScript source code
            class CallbackEncoder {
                constructor() {
                    this.mapping = {};
                    this.seed = 1;
                }

                // encode a callback, return the id
                encodeCallback(callback) {
                    let seedText = this.seed.toString();
                    this.seed = this.seed + 1;
                    this.mapping[seedText] = callback;
                    return seedText;
                }

                // given a id, return the callback
                getCallback(id) {
                    return this.mapping[id];
                }

                // remove a callback
                removeCallback(id) {
                    delete this.mapping[id];
                }
            };

            class EventsHostObjectStub {
                constructor() {
                    this.encoder = new CallbackEncoder();
                }

                async executeCommandAsync(resolve, reject, name, jsonParameters) {
                    let resolveId = this.encoder.encodeCallback(resolve);
                    let rejectId = this.encoder.encodeCallback(reject);
                    console.log('executeCommandAsync(' + resolveId + ', ' + rejectId +', ' + name +', ' + jsonParameters + ')');
                    return await window.EventsHostObject.executeCommandAsync(resolveId, rejectId, name, jsonParameters);
                }

                async executeQueryAsync(resolve, reject, name, jsonParameters) {
                    let resolveId = this.encoder.encodeCallback(resolve);
                    let rejectId = this.encoder.encodeCallback(reject);
                    console.log('executeQueryAsync(' + resolveId + ', ' + rejectId +', ' + name +', ' + jsonParameters + ')');
                    return await window.EventsHostObject.executeQueryAsync(resolveId, rejectId, name, jsonParameters);
                }
                async executeCommand(name, jsonParameters) {
                    console.log('executeCommand(' + name +', ' + jsonParameters + ')');
                    return await window.EventsHostObject.executeCommand(name, jsonParameters);
                }
                async executeQuery(name, jsonParameters) { 
                    console.log('executeQuery(' + name +', ' + jsonParameters + ')');
                    return await window.EventsHostObject.executeQuery(name, jsonParameters);
                }

                //  explicitly tell the host object a callback
                async sendCallback(callbackName, callback) {
                    console.log('sendCallback(' + callbackName + ')');
                    let callbackId = this.encoder.encodeCallback(callback);
                    return await window.EventsHostObject.onNotifyCallback(callbackName, callbackId);
                }

                //  called by C#
                removeCallbacks(resolveId, rejectId) {
                    this.encoder.removeCallback(resolveId);
                    this.encoder.removeCallback(rejectId);
                }

                //  called by C#
                invokeCallback(callbackId, callbackValue) {
                    console.log('invokeCallback');
                    console.log(callbackValue);
                    let callback = this.encoder.getCallback(callbackId);
                    if (callback) {
                        console.log('invoking callback...');
                        callback(callbackValue);
                    }
                }
            };
            window.MessageDispatcherInterface = new EventsHostObjectStub();
            ";
    }
}

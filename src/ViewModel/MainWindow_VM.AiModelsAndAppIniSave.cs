/*
 * Fetches AI provider and model settings from the console as JSON and hands them to A4MAiData, and
 * writes the application ini file. The loader checks the response step by step: missing text, a
 * nonzero ErrorCode, or a missing Result or providers each reports a load error and stops.
 * Otherwise every provider entry is turned into an AiProviderInfo with its regions and model
 * names. The saver holds a lock, makes sure the file exists, reads it, merges in recent project
 * paths and a start number, then writes it back.
 */
using System;
using System.Collections.Generic;
using SyviZa.Model;
using Newtonsoft.Json.Linq;

namespace SyviZa.ViewModel
{
    public partial class MainWindow_VM : MVVM.Base_VM, SyviZa.Interfaces.INavigatorObserver
    {
        #region LoadAiModelsFromConsole

        /// <summary>
        /// Queries the console for AI model configurations and populates A4MAiData.
        /// </summary>
        private void LoadAiModelsFromConsole()
        {
            // Any exception thrown here, such as malformed JSON or a value that cannot be
            // converted, ends in the catch below, so LoadFromGetAiModelsResponse never receives a
            // partial list.
            try
            {
                var result = A4MQueryConsoleModel.Get(false);
                // A null result makes jsonResponse null through the null-conditional call, which
                // is then reported as no response.
                string jsonResponse = result?.GetAiModels();

                if (string.IsNullOrEmpty(jsonResponse))
                {
                    A4MAiData.Get().SetLoadError("No response from Console");
                    return;
                }

                var jsonObj = JObject.Parse(jsonResponse);
                // A missing ErrorCode becomes -1 and is treated as a failure; only 0 lets parsing
                // continue.
                int errorCode = jsonObj["ErrorCode"]?.Value<int>() ?? -1;

                if (errorCode != 0)
                {
                    string errorMsg = jsonObj["ErrorMsg"]?.Value<string>() ?? "Unknown error";
                    A4MAiData.Get().SetLoadError(errorMsg);
                    return;
                }

                // The as cast yields null both when Result is absent and when it is not an object,
                // so both cases give the same error.
                var resultObj = jsonObj["Result"] as JObject;
                if (resultObj == null)
                {
                    A4MAiData.Get().SetLoadError("No Result in response");
                    return;
                }

                var providers = resultObj["providers"] as JArray;
                if (providers == null)
                {
                    A4MAiData.Get().SetLoadError("No providers in response");
                    return;
                }

                var providerInfoList = new System.Collections.Generic.List<AiProviderInfo>();

                foreach (var provToken in providers)
                {
                    // Absent keys fall back to defaults: RequiresApiKey defaults to true, every
                    // other flag to false, and strings to empty.
                    var providerInfo = new AiProviderInfo
                    {
                        Name = provToken["name"]?.Value<string>() ?? "",
                        RequiresApiKey = provToken["requires_api_key"]?.Value<bool>() ?? true,
                        RequiresServiceAccount = provToken["requires_service_account"]?.Value<bool>() ?? false,
                        RequiresContextLength = provToken["requires_context_length"]?.Value<bool>() ?? false,
                        RequiresEndpoint = provToken["requires_endpoint"]?.Value<bool>() ?? false,
                        RequiresRegion = provToken["requires_region"]?.Value<bool>() ?? false,
                        RequiresProjectId = provToken["requires_project_id"]?.Value<bool>() ?? false,
                        RequiresResourceName = provToken["requires_resource_name"]?.Value<bool>() ?? false,
                        RequiresDeploymentName = provToken["requires_deployment_name"]?.Value<bool>() ?? false,
                        DefaultEndpoint = provToken["default_endpoint"]?.Value<string>() ?? "",
                        DefaultEndpointRegion = provToken["default_endpoint_region"]?.Value<string>() ?? ""
                    };

                    // Parse default context length
                    var ctxLenToken = provToken["default_context_length"];
                    if (ctxLenToken != null)
                    {
                        int ctxLen = ctxLenToken.Value<int>();
                        // Values outside the range are dropped silently, leaving
                        // DefaultContextLength at whatever AiProviderInfo starts with: 4096 is
                        // ignored, 32768 is kept.
                        if (ctxLen >= 8192 && ctxLen <= 262144)
                            providerInfo.DefaultContextLength = ctxLen;
                    }

                    // Parse endpoint regions
                    var endpointRegions = provToken["endpoint_regions"] as JArray;
                    if (endpointRegions != null)
                    {
                        foreach (var region in endpointRegions)
                        {
                            string regionStr = region.Value<string>();
                            // Null or empty region entries are skipped.
                            if (!string.IsNullOrEmpty(regionStr))
                                providerInfo.EndpointRegions.Add(regionStr);
                        }
                    }

                    // Parse models
                    var models = provToken["models"] as JArray;
                    if (models != null)
                    {
                        foreach (var model in models)
                        {
                            string modelName = model["name"]?.Value<string>();
                            // Model entries without a name are skipped, and only the name of each
                            // model is kept.
                            if (!string.IsNullOrEmpty(modelName))
                            {
                                providerInfo.Models.Add(new AiModelInfo
                                {
                                    Name = modelName
                                });
                            }
                        }
                    }

                    providerInfoList.Add(providerInfo);
                }

                // Providers are handed over once, after all have been parsed; entries with an
                // empty name are still included.
                A4MAiData.Get().LoadFromGetAiModelsResponse(providerInfoList);
            }
            catch (Exception ex)
            {
                A4MAiData.Get().SetLoadError(ex.Message);
            }
        }

        #endregion LoadAiModelsFromConsole

        /// <summary>
        /// Saves the app ini file; a null recentProjectPaths means use the menu's current list, and
        /// a startNumber of -1 means none was given.
        /// </summary>
        public void SaveAppIniFile ( List<string> recentProjectPaths = null, long startNumber = -1 )
        {
            // The lock keeps concurrent saves from creating, reading and writing the same file at
            // the same time.
            lock ( LockSaveAppIniFile )
            {
                if ( ! System.IO.File.Exists ( App.A4MIniPath ) )
                {
                    var directory = System.IO.Path.GetDirectoryName ( App.A4MIniPath );

                    if ( ! System.IO.Directory.Exists ( directory ) )
                    {
                        System.IO.Directory.CreateDirectory ( directory );
                    }

                    // File.Create returns an open stream; closing it at once releases the handle
                    // so the reader below can open the file.
                    System.IO.File.Create ( App.A4MIniPath ).Close ();
                }

                if ( recentProjectPaths == null )
                {
                    recentProjectPaths = MenuItem_RecentProjects.RecentProjectPaths;
                }

                try
                {
                    IniFileReaderWriter iniFileReader = new IniFileReaderWriter ( App.A4MIniPath );

                    // The existing contents are read first, so the start number lookup and the
                    // merge work on what the file currently holds.
                    iniFileReader.ReadAppIniFile ();

                    // Pull startNumber from ini file when none was given
                    if ( startNumber == -1 && iniFileReader.Read ( "bates.startnumber", out int startNumber2 ) )
                    {
                        startNumber = startNumber2;
                    }

                    _MergeAppIniFileLines ( ref iniFileReader, recentProjectPaths, startNumber );

                    iniFileReader.WriteFile ( false );
                }
                catch ( Exception )
                {
                }
            }
        }
    }
}

/*
 * Keeps the catalog of AI providers and models returned by a GetAiModels response, and answers
 * whether a provider has the settings it needs. Get returns one shared instance.
 * LoadFromGetAiModelsResponse rebuilds the provider, model and API-key maps, keyed by lower-cased
 * names, and sets IsLoaded; SetLoadError records a failure instead. IsProviderConfigured reads
 * those maps together with KeyFileDictionary. Only the three maps rebuilt by the load are cleared
 * on reload; the endpoint, region, key-file and other per-provider maps keep whatever was stored
 * in them.
 */
using MVVM;
using System;
using System.Collections.Generic;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// AI model as received in the GetAiModels response
    /// </summary>
    public class AiModelInfo
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// AI provider as received in the GetAiModels response
    /// </summary>
    public class AiProviderInfo
    {
        /// <summary>
        /// Both lists start empty so a provider built here can be iterated at once; the loader
        /// still checks Models for null because the setter accepts null.
        /// </summary>
        public AiProviderInfo()
        {
            EndpointRegions = new List<string>();
            Models = new List<AiModelInfo>();
        }

        public string Name { get; set; }
        public bool RequiresApiKey { get; set; }
        public bool RequiresServiceAccount { get; set; }
        public bool RequiresEndpoint { get; set; }
        public bool RequiresRegion { get; set; }
        public bool RequiresProjectId { get; set; }
        public bool RequiresResourceName { get; set; }
        public bool RequiresDeploymentName { get; set; }
        public bool RequiresContextLength { get; set; }
        public int? DefaultContextLength { get; set; }
        public string DefaultEndpoint { get; set; }
        public string DefaultEndpointRegion { get; set; }
        public List<string> EndpointRegions { get; set; }
        public List<AiModelInfo> Models { get; set; }
    }

    /// <summary>
    /// Each dictionary is keyed by a lower-cased provider or model name, so lookups must pass names
    /// already lower-cased; no method here lowers its argument.
    /// </summary>
    public class A4MAiData : Base_VM
    {
        public A4MAiData()
        {
            ModelDictionary = new Dictionary<string, (string, string)>();
            ApiKeyDictionary = new Dictionary<string, (string, string)>();
            EndpointDictionary = new Dictionary<string, string>();
            RegionDictionary = new Dictionary<string, string>();
            ProjectIdDictionary = new Dictionary<string, string>();
            ResourceNameDictionary = new Dictionary<string, string>();
            DeploymentNameDictionary = new Dictionary<string, string>();
            KeyFileDictionary = new Dictionary<string, string>();
            ContextLengthDictionary = new Dictionary<string, int>();
            ProviderInfoDictionary = new Dictionary<string, AiProviderInfo>();
            LastEncryptedKeyCache = new Dictionary<string, string>();
            IsLoaded = false;
            LoadError = null;
        }

        // Expose the data (keys are lower case names).
        public Dictionary<string, (string, string)> ModelDictionary;        // model -> (model name, provider key)
        /// <summary>
        /// After a load every listed provider has an entry whose key part is an empty string until
        /// something else stores a key; IsProviderConfigured reads that second tuple item.
        /// </summary>
        public Dictionary<string, (string Name, string ApiKey)> ApiKeyDictionary;       // provider -> (provider name, api key)
        public Dictionary<string, string> EndpointDictionary;
        public Dictionary<string, string> RegionDictionary;
        public Dictionary<string, string> ProjectIdDictionary;
        public Dictionary<string, string> ResourceNameDictionary;
        public Dictionary<string, string> DeploymentNameDictionary;
        public Dictionary<string, string> KeyFileDictionary;
        public Dictionary<string, int> ContextLengthDictionary;
        public Dictionary<string, AiProviderInfo> ProviderInfoDictionary;
        public Dictionary<string, string> LastEncryptedKeyCache;

        /// <summary>
        /// True only after a successful LoadFromGetAiModelsResponse; a null provider list or
        /// SetLoadError leaves it false.
        /// </summary>
        public bool IsLoaded { get; private set; }

        public string LoadError { get; private set; }

        // Private fields.
        private static A4MAiData _A4MAiData = null;

        /// <summary>
        /// Loads data from the A4M API GetAiModelsResponse
        /// </summary>
        /// <param name="providers">Received in the response GetAiModelsResponse</param>
        public void LoadFromGetAiModelsResponse(List<AiProviderInfo> providers)
        {
            // The old entries go first, so providers missing from the new response disappear from
            // these three maps.
            ModelDictionary.Clear();
            ApiKeyDictionary.Clear();
            ProviderInfoDictionary.Clear();

            // A null list leaves the maps empty and IsLoaded false, but LoadError keeps its
            // previous value.
            if (providers == null)
            {
                IsLoaded = false;
                return;
            }

            foreach (var p in providers)
            {
                if (string.IsNullOrEmpty(p.Name)) { continue; }

                string lcProvider = p.Name.ToLower();
                ProviderInfoDictionary[lcProvider] = p;

                // The map was cleared above, so an entry already exists here only when an earlier
                // provider in the same list had the same lower-cased name.
                if (!ApiKeyDictionary.ContainsKey(lcProvider))
                {
                    ApiKeyDictionary[lcProvider] = (p.Name, "");
                }
                else
                {
                    // keep the api key already set
                    var existing = ApiKeyDictionary[lcProvider];
                    // On such a duplicate the stored key part is kept and the display name becomes
                    // the later spelling.
                    ApiKeyDictionary[lcProvider] = (p.Name, existing.Item2);
                }

                if (p.Models != null)
                {
                    foreach (var m in p.Models)
                    {
                        if (string.IsNullOrEmpty(m.Name)) { continue; }

                        string lcModel = m.Name.ToLower();
                        // The first provider to list a model keeps it: if "OpenAI" and "Azure"
                        // both list "GPT-4", "gpt-4" maps to ("GPT-4", "openai").
                        if (!ModelDictionary.ContainsKey(lcModel))
                        { ModelDictionary[lcModel] = (m.Name, lcProvider); }
                    }
                }
            }

            IsLoaded = true;
            LoadError = null;
        }

        public void SetLoadError(string errorMessage)
        {
            IsLoaded = false;
            LoadError = errorMessage;
        }

        /// <summary>
        /// Returns null when the lower-cased name is not in the catalog, including before any load.
        /// </summary>
        public AiProviderInfo GetProviderInfo(string LC_providerName)
        {
            AiProviderInfo info;
            if (ProviderInfoDictionary.TryGetValue(LC_providerName, out info))
            {
                return info;
            }
            return null;
        }

        /// <summary>
        /// A provider counts as configured only if it has an API-key entry and catalog info; a
        /// service-account requirement is checked first, then an API-key requirement, and otherwise
        /// the stored key part must be exactly "(Available)".
        /// </summary>
        public bool IsProviderConfigured(string LC_providerName)
        {
            (string, string) apiKey;
            if (!ApiKeyDictionary.TryGetValue(LC_providerName, out apiKey))
            {
                return false;
            }

            AiProviderInfo info = GetProviderInfo(LC_providerName);
            if (info == null)
            {
                return false;
            }

            // Needing a service account overrides needing an API key: only a non-empty key-file
            // path counts, and the stored API key is ignored.
            if (info.RequiresServiceAccount)
            {
                string keyFile;
                return KeyFileDictionary.TryGetValue(LC_providerName, out keyFile) && !string.IsNullOrEmpty(keyFile);
            }

            if (info.RequiresApiKey)
            {
                return !string.IsNullOrEmpty(apiKey.Item2);
            }

            return apiKey.Item2 == "(Available)";
        }

        /// <summary>
        /// No longer loads anything
        /// </summary>
        [Obsolete("Use LoadFromGetAiModelsResponse instead")]
        public void LoadDictionaries()
        {
        }


        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards, so every
        /// caller shares the same dictionaries.
        /// </summary>
        public static A4MAiData Get()
        {
            if (_A4MAiData == null)
            {
                _A4MAiData = new A4MAiData();
            }
            return _A4MAiData;
        }
    }
}

using System;
using RenbeNex.Contracts;
using Newtonsoft.Json;

namespace SelmeNex.Domain.Interfaces.Remote
{
    partial class TestPackage : IStartupConfig
    {
        public TestPackage(string id, string testPackageUrl, string password, string startUrl, bool shouldClean, Action<object> progress)
        {
            Id = id;
            StartUrl = startUrl;
            ShouldClean = shouldClean;
            TestPackageUrl = testPackageUrl;
            // A null progress fails only when ReportProgress is invoked, not here.
            ReportProgress = (state) =>
            {
                progress(state);
            };
            Password = password;
        }

        public string StartUrl { get; }
        public bool ShouldClean { get; }
        public string TestPackageUrl { get; }
        public string Password { get; }
        /// <summary>
        /// Keeps the delegate out of serialized output, which Json.NET cannot write.
        /// </summary>
        [JsonIgnore]
        public Action<object> ReportProgress { get; }
        /// <summary>
        /// Id alone is settable after construction.
        /// </summary>
        public string Id { get; set; }
    }
}

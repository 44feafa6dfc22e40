using System;
using Newtonsoft.Json;

namespace SelmeNex.Domain.Interfaces.Remote {
    internal class TestPackage : IRemoteItem {
        public TestPackage(string id, string testPackageUrl, string password, string startUrl, bool shouldClean, Action<object> progress) {
            Id = id;
            StartUrl = startUrl;
            ShouldClean = shouldClean;
            TestPackageUrl = testPackageUrl;
            ReportProgress = o => progress(o);
            Password = password;
        }
        public string Id { get; set; }
        public string StartUrl { get; }
        public bool ShouldClean { get; }
        public string TestPackageUrl { get; }
        public string Password { get; }

        [JsonIgnore] public Action<object> ReportProgress { get; }
    }
}

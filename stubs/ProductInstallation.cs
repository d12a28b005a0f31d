// Stand-in for the DTF library's ProductInstallation and FeatureInstallation
// (Microsoft.Deployment.WindowsInstaller), which read the products installed on this computer through
// msi.dll: here the installed products are an in-memory list.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class ProductInstallation
    {
        private static readonly ConcurrentDictionary<string, Tuple<string, IDictionary<string, InstallState>>> installed =
            new ConcurrentDictionary<string, Tuple<string, IDictionary<string, InstallState>>>(StringComparer.OrdinalIgnoreCase);

        private readonly string productCode;

        public ProductInstallation(string productCode)
        {
            this.productCode = productCode;
        }

        /// <summary>
        /// The userSid and context arguments are ignored in this stub, and every product is looked
        /// up in one shared list. DTF's ProductInstallation instead queries the product for that
        /// user and that installation context.
        /// </summary>
        public ProductInstallation(string productCode, string userSid, UserContexts context)
            : this(productCode)
        {
        }

        /// <summary>Stand-in only: records a product as installed at that folder with those feature states.</summary>
        public static void Register(string productCode, string installLocation, IDictionary<string, InstallState> features)
        {
            installed[productCode] = Tuple.Create(installLocation, features);
        }

        public string InstallLocation => Product.Item1;

        public IEnumerable<FeatureInstallation> Features => Product.Item2.Keys.Select(name => new FeatureInstallation(name, productCode));

        internal Tuple<string, IDictionary<string, InstallState>> Product =>
            installed.TryGetValue(productCode ?? "", out var product) ? product : throw new ArgumentException("Unknown product: " + productCode);
    }

    public abstract class InstallationPart
    {
        public abstract InstallState State { get; }
    }

    public class FeatureInstallation : InstallationPart
    {
        private readonly string productCode;

        public FeatureInstallation(string featureName, string productCode)
        {
            FeatureName = featureName;
            this.productCode = productCode;
        }

        public string FeatureName { get; }

        public override InstallState State =>
            new ProductInstallation(productCode).Product.Item2.TryGetValue(FeatureName, out var state) ? state : InstallState.Unknown;
    }
}

/*
 * Loads a certificate file from disk into the current user's Mono intermediate-CA or trusted-root
 * store, then logs how many certificates that store holds.
 */
using System;
using System.IO;
using Mono.Security.X509;
using UnityEngine;

namespace Cert
{
    public class MonoCertificates
    {
        public static void Add(string path, bool intermediate)
        {
            var bytes = File.ReadAllBytes(path);
            var cert = new X509Certificate(bytes);
            // True selects the intermediate CA store; false selects the trusted root store.
            var store = intermediate
                ? X509StoreManager.CurrentUser.IntermediateCA
                : X509StoreManager.CurrentUser.TrustedRoot;
            store.Import(cert);
            Debug.Log("Certificates: " + store.Certificates.Count);
        }
    }
}

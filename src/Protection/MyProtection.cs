/*
 * Sets up ASP.NET Core data protection. Keys are kept as files in a given directory, each new key
 * lives 36500 days (about a century), and the keys are isolated under an application name.
 * Payloads are encrypted with AES-256-CBC and authenticated with HMAC-SHA512.
 */
using System;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption.ConfigurationModel;
using Microsoft.Extensions.DependencyInjection;

namespace Point.MVC6.Protection
{
    public class MyProtection
    {
        public static void SetDataProtection(IServiceCollection services, string keyPath, string appName)
        {
            var dataProtection = services
                .AddDataProtection()
                .PersistKeysToFileSystem(
                    new System.IO.DirectoryInfo(keyPath))
                .SetDefaultKeyLifetime(
                    TimeSpan.FromDays(36500))
                .SetApplicationName(appName);

            // Applies to keys made after this point; data protected with these keys is encrypted
            // with AES-256-CBC, then signed with HMAC-SHA512.
            dataProtection.UseCryptographicAlgorithms(
                new AuthenticatedEncryptorConfiguration()
                {
                    EncryptionAlgorithm = EncryptionAlgorithm.AES_256_CBC,
                    ValidationAlgorithm = ValidationAlgorithm.HMACSHA512
                });
        }
    }
}

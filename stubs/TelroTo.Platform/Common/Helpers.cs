// Stand-in for the maker's TelroTo.Common helpers: mapping, cryptography, obfuscation, certificate check, debouncer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading;
using AutoMapper;
using TelroTo.Common.Logging;

namespace TelroTo.Common.Helpers
{
    public interface IMappingHelper
    {
        TDestination Map<TSource, TDestination>(TSource source);
    }

    /// <summary>
    /// AutoMapper over every registered <see cref="Profile"/>, configured on the first map.
    /// </summary>
    public class MappingHelper : IMappingHelper
    {
        private readonly Lazy<IMapper> _mapper;

        public MappingHelper(Func<IEnumerable<Profile>> profiles)
        {
            _mapper = new Lazy<IMapper>(() => new MapperConfiguration(cfg => cfg.AddProfiles(profiles())).CreateMapper());
        }

        public TDestination Map<TSource, TDestination>(TSource source)
        {
            return _mapper.Value.Map<TSource, TDestination>(source);
        }
    }

    public interface ICryptographyHelper
    {
        string DecryptCipher(string cipher, int numberOfCharactersForCipher);
    }

    /// <summary>
    /// Decrypts what `openssl enc -aes-256-cbc -pbkdf2 -md sha256 -a -A -pass pass:KEY` encrypts:
    /// base64 of "Salted__", a salt of the given length and the cipher text; key and IV by PBKDF2-SHA256 (10000 rounds).
    /// </summary>
    public class CryptographyHelper : ICryptographyHelper
    {
        private readonly string _key;

        public CryptographyHelper(string key)
        {
            _key = key;
        }

        public string DecryptCipher(string cipher, int numberOfCharactersForCipher)
        {
            if (string.IsNullOrEmpty(cipher))
            {
                return cipher;
            }
            var bytes = Convert.FromBase64String(cipher);
            var salt = bytes.Skip(8).Take(numberOfCharactersForCipher).ToArray();
            var keyIv = new Rfc2898DeriveBytes(_key, salt, 10000, HashAlgorithmName.SHA256).GetBytes(48);
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(keyIv.Take(32).ToArray(), keyIv.Skip(32).ToArray()))
            {
                var offset = 8 + numberOfCharactersForCipher;
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, offset, bytes.Length - offset));
            }
        }
    }

    public interface IComputerManager
    {
        SecurityIdentifier GetWindowsSecurityIdentifier();
        string GetHardwareSerialNumber();
        string GetMacAddresses();
        string GetOperatingSystemBitness();
    }

    public interface IDataObfuscator
    {
        string ObfuscateString(string value);
    }

    /// <summary>
    /// One-way hash (SHA-256, hexadecimal) of a value.
    /// </summary>
    public class DataObfuscator : IDataObfuscator
    {
        public string ObfuscateString(string value)
        {
            if (value == null)
            {
                return null;
            }
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(value)).Select(b => b.ToString("x2")));
            }
        }
    }

    public class CertificateValidator : IDisposable
    {
        private readonly ILoggerHelper _logger;

        public CertificateValidator(ILogHelperFactory logHelperFactory)
        {
            _logger = logHelperFactory.CreateLoggerHelper(nameof(CertificateValidator));
        }

        public bool ValidateCertificateHandler(object sender, X509Certificate certificate, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }
            _logger.TraceWarning($"Server certificate {certificate?.Subject} refused: {errors}");
            return false;
        }

        public void Dispose()
        {
            _logger.Dispose();
        }
    }

    /// <summary>
    /// Runs its action once the interval passes without a new trigger. When suspendAfterRun is set, it then
    /// holds further triggers until <see cref="Resume"/>.
    /// </summary>
    public class Debouncer : IDisposable
    {
        private readonly bool _suspendAfterRun;
        private readonly Action _action;
        private readonly int _interval;
        private readonly Timer _timer;
        private bool _suspended;
        private bool _pending;

        public Debouncer(bool suspendAfterRun, Action action, int interval)
        {
            _suspendAfterRun = suspendAfterRun;
            _action = action;
            _interval = interval;
            _timer = new Timer(_ => Run());
        }

        public void Trigger()
        {
            lock (_timer)
            {
                _pending = true;
                if (!_suspended)
                {
                    _timer.Change(_interval, Timeout.Infinite);
                }
            }
        }

        public void Resume()
        {
            lock (_timer)
            {
                _suspended = false;
                if (_pending)
                {
                    _timer.Change(_interval, Timeout.Infinite);
                }
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        private void Run()
        {
            lock (_timer)
            {
                _pending = false;
                _suspended = _suspendAfterRun;
            }
            _action();
        }
    }
}

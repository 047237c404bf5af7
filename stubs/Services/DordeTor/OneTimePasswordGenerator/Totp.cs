// Stand-in for the one-time password generator (Services.DordeTor.OneTimePasswordGenerator): time-based codes per RFC 6238.
using System.Security.Cryptography;
using System.Text;

namespace Torritix.Services.DordeTor.OneTimePasswordGenerator
{
    public class Totp
    {
        private readonly byte[] _secretKey;

        private readonly int _timeStep;

        private readonly OtpHashMode _mode;

        private readonly int _totpSize;

        private readonly TimeSpan _timeCorrection;

        /// <param name="secretKey">The shared secret.</param>
        /// <param name="timeStep">Seconds per code.</param>
        /// <param name="mode">The HMAC hash.</param>
        /// <param name="totpSize">Digits per code.</param>
        /// <param name="timeCorrection">How far this machine's clock is behind the true time (none when null).</param>
        public Totp(byte[] secretKey, int timeStep, OtpHashMode mode, int totpSize, TimeSpan? timeCorrection = null)
        {
            _secretKey = secretKey;
            _timeStep = timeStep;
            _mode = mode;
            _totpSize = totpSize;
            _timeCorrection = timeCorrection ?? TimeSpan.Zero;
        }

        /// <summary>
        /// True when the code is the one of the current time step or of one of the
        /// <paramref name="allowedTotpGap"/> steps before it.
        /// </summary>
        public bool IsTotpMatchingAnyPreviousOtps(string secondOtp, int allowedTotpGap)
        {
            if (string.IsNullOrEmpty(secondOtp))
            {
                return false;
            }

            long currentStep = (DateTimeOffset.UtcNow + _timeCorrection).ToUnixTimeSeconds() / _timeStep;
            byte[] entered = Encoding.ASCII.GetBytes(secondOtp);
            bool matched = false;
            for (long step = currentStep; step >= currentStep - allowedTotpGap; step--)
            {
                // Every step is checked and compared in fixed time, so timing tells nothing.
                matched |= CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(ComputeTotp(step)), entered);
            }

            return matched;
        }

        /// <summary>HOTP (RFC 4226) of the step counter, as totpSize zero-padded digits.</summary>
        private string ComputeTotp(long step)
        {
            byte[] counter = BitConverter.GetBytes(step);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(counter);
            }

            byte[] hash = _mode switch
            {
                OtpHashMode.Sha512 => HMACSHA512.HashData(_secretKey, counter),
                _ => throw new NotSupportedException($"Hash mode {_mode} is not supported."),
            };

            int offset = hash[^1] & 0x0F;
            int binary = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            int code = (int)(binary % (long)Math.Pow(10, _totpSize));
            return code.ToString(new string('0', _totpSize));
        }
    }
}

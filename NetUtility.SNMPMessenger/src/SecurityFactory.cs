/*
 * Maps the SNMPv3 privacy and authentication modes to a new instance of the matching algorithm
 * class on every call, rejecting None with ArgumentException and any unlisted value with
 * InvalidOperationException.
 */
using System;

namespace NetUtility.SNMPMessenger
{
    static class SecurityFactory
    {
        /// <summary>
        /// 암호화 방식을 입력 받은 후 해당 방식에 대한 instance를 획득합니다.
        /// </summary>
        /// <param name="privacyMode">이용할 암호화 방식</param>
        /// <returns></returns>
        public static PrivacyBase GetPrivacy(SnmpV3PrivacyMode privacyMode)
        {
            switch (privacyMode)
            {
                case SnmpV3PrivacyMode.None:
                    // None is refused rather than mapped to null, so callers must decide on
                    // no-privacy before asking for an algorithm.
                    throw new ArgumentException("사용자는 암호화방식을 지정해야합니다.");
                case SnmpV3PrivacyMode.DES:
                    return new DESPrivacy();
                case SnmpV3PrivacyMode.AES128:
                    return new AES128Privacy();
                case SnmpV3PrivacyMode.AES192:
                    return new AES192Privacy();
                case SnmpV3PrivacyMode.AES256:
                    return new AES256Privacy();
                case SnmpV3PrivacyMode.TripleDES:
                    return new TripleDESPrivacy();
                default:
                    // Reached only for values outside the listed cases, such as an integer cast to
                    // SnmpV3PrivacyMode.
                    throw new InvalidOperationException("지원하지 않는 방식입니다.");
            }
        }
        /// <summary>
        /// 인증 방식을 입력받은 뒤 해당 instance를 획득합니다.
        /// </summary>
        /// <param name="authenticationMode">인증 방식</param>
        /// <returns></returns>
        public static AuthenticationBase GetAuthentication(SnmpV3AuthenticateMode authenticationMode)
        {
            // Only MD5 and SHA are mapped; the returned object supplies the localized keys that
            // the privacy classes use.
            switch (authenticationMode)
            {
                case SnmpV3AuthenticateMode.None:
                    throw new ArgumentException("사용자는 인증을 획득하기 위해 인증 방법을 지정해야합니다.");
                case SnmpV3AuthenticateMode.MD5:
                    return new MD5Authentication();
                case SnmpV3AuthenticateMode.SHA:
                    return new SHAAuthentication();
                default:
                    throw new InvalidOperationException("특정 인증 방법을 지원하지않습니다.");
            }
        }
    }
}

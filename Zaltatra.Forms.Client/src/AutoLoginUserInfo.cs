/*
 * Captures the details a server sends back after an automatic login, read from the response
 * headers when the object is constructed and exposed read-only afterwards. The constructor reads
 * each named header. A header that is missing leaves its string field null. The two license counts
 * are parsed as integers, and a failed parse is swallowed, so callers see 0 instead of an
 * exception.
 */
using System;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Zaltatra.Forms.Client
{
    public class AutoLoginUserInfo
    {
        private string apiKey;

        private bool designer;

        private string tenantId;

        private string userId;

        private string edition;

        private string version;

        private string revision;

        private int maxUsers;

        private int maxNamedUsers;

        private string securityManagerName;

        /// <summary>
        /// The response must not be null, because its Headers are read directly. Values are read
        /// once here, so later changes to the response are not reflected.
        /// </summary>
        public AutoLoginUserInfo(System.Net.HttpWebResponse response)
        {
            apiKey = response.Headers["apikey.autologin"];

            // String == compares ordinally, so only the exact lowercase "true" sets Designer.
            // "True", "1" or a missing header all leave it false.
            designer = ("true" == response.Headers["zaltatra.designer"]);

            tenantId = response.Headers["zaltatra.tenant"];

            userId = response.Headers["zaltatra.subject.id"];

            edition = response.Headers["zaltatra.edition"];

            securityManagerName = response.Headers["zaltatra.security.manager"];

            version = response.Headers["zaltatra.version"];

            revision = response.Headers["revision"];

            // A missing header passes null to int.Parse, which throws ArgumentNullException. Text
            // such as "ten" or "99999999999" throws too. The catch keeps maxUsers at 0, so 0 means
            // absent, unparsable or a real zero.
            try
            {
                maxUsers = int.Parse(response.Headers["zaltatra.license.concurrent.users"]);
            }
            catch (Exception)
            {
                //NOP
            }

            // This is the same fallback as the concurrent-user count: any parse failure leaves
            // maxNamedUsers at 0.
            try
            {
                maxNamedUsers = int.Parse(response.Headers["zaltatra.license.max.users"]);
            }
            catch (Exception)
            {
            }
        }

        public string ApiKey
        {
            get
            {
                return apiKey;
            }
        }

        public bool Designer
        {
            get
            {
                return designer;
            }
        }

        public string TenantId
        {
            get
            {
                return tenantId;
            }
        }

        public string UserId
        {
            get
            {
                return userId;
            }
        }

        public string Edition
        {
            get
            {
                return edition;
            }
        }

        public string Version
        {
            get
            {
                return version;
            }
        }

        public string Revision
        {
            get
            {
                return revision;
            }
        }

        public int MaxUsers
        {
            get
            {
                return maxUsers;
            }
        }

        public int MaxNamedUsers
        {
            get
            {
                return maxNamedUsers;
            }
        }

        public string SecurityManagerName
        {
            get
            {
                return securityManagerName;
            }
        }
    }
}

/*
 * Shared settings for the client tests: the service endpoint and application name, sign-in
 * accounts for two domains, and paths to resource files. AtomTest inherits from this class, so
 * tests use the members without qualification.
 */
using System;
using System.IO;

namespace Zaltatra.Forms.Client.Tests
{
    public class Constants
    {
        /// <summary>
        /// SetUp passes this to the FormsService constructor along with BASE_URL.
        /// </summary>
        public const String APP_NAME = "C# Tests";
        public const String BASE_URL = "http://localhost:8082";

        /// <summary>
        /// Accounts on the default test domain. A user name is the part before '@'.
        /// </summary>
        public const String ADMIN_USR = "admin@test.com";
        /// <summary>
        /// Each password constant pairs with the user constant just before it.
        /// </summary>
        public const String ADMIN_PWD = "admin";
        public const String TEST1_USR = "test1@test.com";
        public const String TEST1_PWD = "test1";
        public const String TEST2_USR = "test2@test.com";
        public const String TEST2_PWD = "test2";

        /// <summary>
        /// Accounts for the second domain. They mirror the default ones.
        /// </summary>
        public const String ADMIN_DSM_USR = "admin@testDSM.com";
        public const String ADMIN_DSM_PWD = "admin";
        public const String TEST1_DSM_USR = "test1@testDSM.com";
        public const String TEST1_DSM_PWD = "test1";
        public const String TEST2_DSM_USR = "test2@testDSM.com";
        public const String TEST2_DSM_PWD = "test2";

        /// <summary>
        /// The Resources folder that the build places beside the test assembly. It is static but
        /// not readonly, yet the paths below are combined from it once, during type
        /// initialization, so assigning it later does not move them.
        /// </summary>
        public static String RESOURCE_DIR = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

        /// <summary>
        /// Every path is built by joining RESOURCE_DIR with a file name, and each is static
        /// readonly, so it is fixed once the type is first used. TestQueryContent uploads this
        /// application package and reads its content back.
        /// </summary>
        public static readonly String APPLICATION_FILE = Path.Combine(RESOURCE_DIR, "AzucarSubmissionForm-Samplestore_app.zip");
        public static readonly String APPLICATION0_14116_APP = Path.Combine(RESOURCE_DIR, "14116_Application0_app.zip");
        public static readonly String APPLICATION0_APP = Path.Combine(RESOURCE_DIR, "Application0_app.zip");
        /// <summary>
        /// The form-type feed test uploads this package.
        /// </summary>
        public static readonly String FORMTYPE_ATOM_TEST_ZIP = Path.Combine(RESOURCE_DIR, "FormTypeAtomTest_form.zip");
        public static readonly String FORMTYPE_ATOM_TEST_XML = Path.Combine(RESOURCE_DIR, "FormTypeAtomTest_form.xml");
        public static readonly String PURCHASE_ORDER_XML = Path.Combine(RESOURCE_DIR, "purchaseorder.xml");
        public static readonly String PURCHASE_ORDER_XSD = Path.Combine(RESOURCE_DIR, "purchaseorder.xsd");
        public static readonly String EMPLOYEE_XSD_ZIP = Path.Combine(RESOURCE_DIR, "employee.zip");
        public static readonly String DATA_ISSUES_FORM = Path.Combine(RESOURCE_DIR, "dataIssue_form.zip");
        public static readonly String DATA_ISSUES_ZALTATRA_XML = Path.Combine(RESOURCE_DIR, "dataIssue_zaltatra.xml");
        public static readonly String DATA_ISSUES_IDATIX_XML = Path.Combine(RESOURCE_DIR, "dataIssue_partner.xml");
        public static readonly String DATA_ISSUES_SIG_TXT = Path.Combine(RESOURCE_DIR, "dataIssue_signature.txt");
        public static readonly String BAD_DOC_URI_APP_ZIP = Path.Combine(RESOURCE_DIR, "BadDocURI_02_612_app.zip");
        public static readonly String TEST_THEME = Path.Combine(RESOURCE_DIR, "Test_Theme.zip");
        /// <summary>
        /// The insert, replace and copy tests all upload this application package, some of them
        /// more than once.
        /// </summary>
        public static readonly String TEST_APPLICATION = Path.Combine(RESOURCE_DIR, "Test_Application.zip");
        /// <summary>
        /// The schema feed test adds this schema to the fixture's application.
        /// </summary>
        public static readonly String TEST_FORM_XSD = Path.Combine(RESOURCE_DIR, "Test_Form.xsd");
        public static readonly String TEST_FORM_ZIP = Path.Combine(RESOURCE_DIR, "Test_Form.zip");
        public static readonly String TEST_FLOW_XSD = Path.Combine(RESOURCE_DIR, "Test_Flow.xsd");
        /// <summary>
        /// The flow-type feed test uploads this package.
        /// </summary>
        public static readonly String TEST_FLOW_ZIP = Path.Combine(RESOURCE_DIR, "Test_Flow.zip");
        public static readonly String TEST_APPROVAL_FLOW_ZIP = Path.Combine(RESOURCE_DIR, "Test_Approval_Flow.zip");
        public static readonly String TEST_CONTROL_TYPE_SIMPLE_FORM_ZIP = Path.Combine(RESOURCE_DIR, "ControlTypesSimpleForm.zip");
        public static readonly String TEST_STYLE_APPLICATION = Path.Combine(RESOURCE_DIR, "SimpleFormAtomTest_app.zip");
        public static readonly String TEST_STYLE = Path.Combine(RESOURCE_DIR, "MyOwnBlue.style");
        /// <summary>
        /// The script tests set this file as the application's script. TestGetScript expects the
        /// fetched script to be 43 characters long.
        /// </summary>
        public static readonly String TEST_SCRIPT = Path.Combine(RESOURCE_DIR, "custom.js");
        public static readonly String TEST_USERS_CSV = Path.Combine(RESOURCE_DIR, "users_testDotCom.csv");
        public static readonly String TEST_DELETE_USERS_CSV = Path.Combine(RESOURCE_DIR, "users_delete_testDotCom.csv");
    }
}

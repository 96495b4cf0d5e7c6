/*
 * Tests the three registration pages in order: account number and verification on SignUpOne, email
 * and password on SignUpTwo, and a secret question and answer on SignUpThree, which sends the
 * registration. Each page alerts and stays until its fields pass. The server's refusal reason is
 * read from the StatusMsg key in secure storage. A successful registration is then confirmed by
 * signing in.
 */
using System.Collections.Generic;
using Xunit;

namespace ObroZa.Tests
{
    public class SignUpTests : AppTest
    {
        /// <summary>
        /// Alert prefixes shared by the tests: a refused registration, and a missing question or
        /// answer.
        /// </summary>
        const string Failed = "alert: Error | Registration Failed!";
        const string Missing = "alert: Alert | Please Make Sure That You Have Selected A Secret Question";

        /// <summary>
        /// Fills in the first two pages and reaches SignUpThree. The parameters let the refusal
        /// cases vary the account, verification and email.
        /// </summary>
        List<string> ToSignUpThree(string account = "200201", string verification = "4321", string email = "new@example.com") =>
            Do("tap Sign Up", "type Account " + account, "type Verification " + verification, "tap Next",
               "type Email " + email, "type Password Pa55word", "type Confirm Pa55word", "tap Next");

        [Fact]
        public void NewUserSignsUpThroughThreePagesAndThenSignsIn()
        {
            ToSignUpThree();
            Assert.Equal("SignUpThree", Screen);

            var lines = Do("pick Picker 1", "type Secret Fluffy", "tap Submit");
            Assert.Contains(lines, l => l.StartsWith("alert: Thank You | You have successfully registered"));
            Do("ok");
            Assert.Equal("MainPage", Screen);

            // The new credentials sign in, giving member 2002 and its single account.
            SignIn("new@example.com", "Pa55word");
            Assert.Equal("MenuPage/Messaging", Screen);
            Assert.Equal("2002", Stored("MemberNumber"));
            Assert.Equal(new[] { "200201" }, LoadingPage1.accounts);
        }

        [Fact]
        public void SignUpOneAndTwoAlertAndStayUntilTheFieldsPass()
        {
            Do("tap Sign Up");
            Assert.StartsWith("alert: AlertMessage | Please enter your account number", Alert(Do("tap Next")));
            // An account number alone is not enough, because the verification number is also
            // required.
            Assert.NotNull(Alert(Do("ok", "type Account 200201", "tap Next")));
            Do("ok", "type Verification 4321", "tap Next");
            Assert.Equal("SignUpTwo", Screen);

            // No email typed at all.
            Assert.StartsWith("alert: AlertMessage | There seems to be a problem with your email", Alert(Do("tap Next")));
            Do("ok", "type Email new@example.com", "type Password Pa55word");
            // No confirmation, then one that differs.
            Assert.EndsWith("Your passwords do not match! | Ok", Alert(Do("tap Next")));
            Assert.EndsWith("Your passwords do not match! | Ok", Alert(Do("ok", "type Confirm Pa55wort", "tap Next")));
            // Matching passwords with "&" are refused too.
            Assert.Contains("does not support the & symbol", Alert(Do("ok", "type Password Pa&5word", "type Confirm Pa&5word", "tap Next")));
            Do("ok");
            Assert.Equal("SignUpTwo", Screen);

            Do("type Password Pa55word", "type Confirm Pa55word", "tap Next");
            Assert.Equal("SignUpThree", Screen);
        }

        [Fact]
        public void SignUpThreeNeedsAQuestionAndAnAnswerBeforeSending()
        {
            ToSignUpThree();

            // An answer without a question, and item 0 with an empty answer, both get the
            // missing-question alert.
            Assert.StartsWith(Missing, Alert(Do("type Secret Fluffy", "tap Submit")));
            Assert.StartsWith(Missing, Alert(Do("ok", "type Secret ", "pick Picker 0", "tap Submit")));
            Do("ok");
            Assert.Equal("SignUpThree", Screen);
            // Status is still unset, so no registration request went out.
            Assert.Null(Stored("Status"));   // nothing was sent

            Do("tap Back");
            Assert.Equal("SignUpTwo", Screen);
            Do("tap Cancel");
            Assert.Equal("MainPage", Screen);
        }

        [Fact]
        public void RefusedRegistrationsShowTheFailureAndReturnToSignIn()
        {
            // Cases: a wrong verification number, an unknown account, and an email already in use.
            // The third differs from the existing one only in letter case.
            var refusals = new[]
            {
                ("200201", "1234", "new@example.com", "Verification number does not match"),
                ("999999", "4321", "new@example.com", "Account not found"),
                ("200201", "4321", "MEMBER@example.com", "Email already registered"),
            };
            foreach (var (account, verification, email, reason) in refusals)
            {
                ToSignUpThree(account, verification, email);
                Assert.StartsWith(Failed, Alert(Do("pick Picker 2", "type Secret Pratt", "tap Submit")));
                Do("ok");
                Assert.Equal("MainPage", Screen);
                // Each refusal leaves the server's reason in StatusMsg and returns to MainPage.
                Assert.Equal(reason, Stored("StatusMsg"));
            }

            // A retry on a new page needs a question picked again.
            ToSignUpThree();
            Assert.StartsWith(Missing, Alert(Do("type Secret Pratt", "tap Submit")));
            Do("ok", "tap Cancel");

            // Nobody was registered: the new user's password signs nobody in.
            Do("type Email new@example.com", "type Password Pa55word", "tap Sign In");
            // No member number is stored, so that sign-in failed.
            Assert.Null(Stored("MemberNumber"));
        }
    }
}

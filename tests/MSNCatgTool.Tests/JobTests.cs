/*
 * Checks the CSV export and the status text, both built from static state, so each test sets or
 * adds what it asserts on.
 */
using System.Collections.Generic;
using Xunit;

namespace MSNCatgTool.Tests
{
    /// <summary>
    /// The jobs that run without WPF: the CSV export and the status text.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void ExportWritesOneHandleAndCategoriesLinePerUser()
        {
            MsnUser.Users = new List<MsnUser>
            {
                new MsnUser { Handle = "1:ann@mail.com", Name = "Ann", Categories = new[] { "MSN-Work", "MSN-Golf" } },
                new MsnUser { Handle = "1:bob@mail.com", Name = "Bob", Categories = new string[0] },
            };

            // Each user gives handle, comma, categories joined by '|', then CRLF; Bob's empty
            // array leaves nothing after his comma.
            Assert.Equal("1:ann@mail.com,MSN-Work|MSN-Golf\r\n1:bob@mail.com,\r\n", MsnUser.Export());
        }

        [Fact]
        public void StatusShowsEarlierMessagesWhenHandlerIsSetThenEveryLine()
        {
            List<string> shown = new List<string>();
            // The expected text assumes StatusInfo held no earlier message.
            StatusInfo.Add("**Warning**: Skype not ready!!");

            // Setting the handler passes the held warning at once, giving the first entry.
            StatusInfo.StatusChange = s => shown.Add(s);
            StatusInfo.Add("Reading contacts");

            Assert.Equal(new[] { "**Warning**: Skype not ready!!", "**Warning**: Skype not ready!!\nReading contacts" }, shown);
        }
    }
}

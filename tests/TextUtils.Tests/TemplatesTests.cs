/*
 * Checks how Templates reads its folder whenever Path is set. Each XML file that holds a whole
 * template is added. Each file that does not is listed in FailedToLoad under its path, with a
 * message.
 */
using System.IO;
using Xunit;

namespace TextUtils.Tests
{
    public class TemplatesTests : TempFolder
    {
        [Fact]
        public void LoadsTheGoodTemplatesAndListsTheBrokenOnes()
        {
            Write("good.xml", Template("<Section Start=\"^A\"><Value Pattern=\"(?&lt;X&gt;x)\"/></Section>"));
            // "(" is not a valid regular expression, so this file fails to load while good.xml
            // still loads.
            string broken = Write("broken.xml", Template("<Value Pattern=\"(\"/>"));
            var templates = new Templates { Path = Folder };

            Assert.Single(templates);
            Assert.Equal("Log", templates[0].Name);
            Assert.Equal(new[] { broken }, templates.FailedToLoad.Keys);
            Assert.NotEmpty(templates.FailedToLoad[broken]);

            Write("second.xml", Template(""));
            // Setting the same path again rereads the folder. The template with no rules loads,
            // and the broken file is still listed only once.
            templates.Path = templates.Path;
            Assert.Equal(2, templates.Count);
            Assert.Single(templates.FailedToLoad);
        }

        /// <summary>
        /// In order: unclosed XML, no Name, wrong root element, Section without Start, Highlight
        /// without Pattern, invalid Start pattern, and the elements Line and Tree.
        /// </summary>
        [Theory]
        [InlineData("<Template Name=\"Log\"><Section")]
        [InlineData("<Template Files=\"*.log\"/>")]
        [InlineData("<Other Name=\"Log\"/>")]
        [InlineData("<Template Name=\"Log\"><Section End=\"x\"/></Template>")]
        [InlineData("<Template Name=\"Log\"><Highlight Key=\"x\"/></Template>")]
        [InlineData("<Template Name=\"Log\"><Section Start=\"[\"/></Template>")]
        [InlineData("<Template Name=\"Log\"><Line Pattern=\"x\"/></Template>")]
        [InlineData("<Template Name=\"Log\"><Tree/></Template>")]
        public void AFileThatIsNotAWholeTemplateFailsToLoad(string Text)
        {
            string file = Write("t.xml", Text);
            var templates = new Templates { Path = Folder };

            Assert.Empty(templates);
            Assert.Contains(file, templates.FailedToLoad.Keys);
        }

        [Fact]
        public void AMissingFolderThrows()
        {
            var templates = new Templates();
            // The Path setter throws DirectoryNotFoundException when the folder does not exist.
            Assert.Throws<DirectoryNotFoundException>(() => templates.Path = Path.Combine(Folder, "missing"));
        }
    }
}

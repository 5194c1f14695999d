// Stand-in for MadMilkman.Ini: IniFile as TonyaJobsV calls it, reading and writing the file
// through the NuGet package ini-parser-netstandard.
using IniParser;
using IniParser.Model;

namespace MadMilkman.Ini
{
    public class IniFile
    {
        IniData data = new IniData();

        public IniSectionCollection Sections { get { return new IniSectionCollection(data.Sections); } }

        public void Load(string filePath)
        {
            data = new FileIniDataParser().ReadFile(filePath);
        }

        public void Save(string filePath)
        {
            new FileIniDataParser().WriteFile(filePath, data);
        }
    }

    public class IniSectionCollection
    {
        readonly SectionDataCollection sections;

        internal IniSectionCollection(SectionDataCollection sections) { this.sections = sections; }

        public void Add(string sectionName) { sections.AddSection(sectionName); }

        public IniSection this[string sectionName] { get { return new IniSection(sections.GetSectionData(sectionName)); } }
    }

    public class IniSection
    {
        readonly SectionData section;

        internal IniSection(SectionData section) { this.section = section; }

        public IniKeyCollection Keys { get { return new IniKeyCollection(section.Keys); } }
    }

    public class IniKeyCollection
    {
        readonly KeyDataCollection keys;

        internal IniKeyCollection(KeyDataCollection keys) { this.keys = keys; }

        /// <summary>
        /// Returns nothing, unlike MadMilkman.Ini, whose Add gives back the new IniKey.
        /// </summary>
        public void Add(string keyName) { keys.AddKey(keyName); }

        public IniKey this[string keyName] { get { return new IniKey(keys.GetKeyData(keyName)); } }
    }

    public class IniKey
    {
        readonly KeyData key;

        internal IniKey(KeyData key) { this.key = key; }

        public string Value { get { return key.Value; } set { key.Value = value; } }
    }
}

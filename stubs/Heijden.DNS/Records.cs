// Stand-in for the Heijden.DNS resolver library, written for this project: answer records.
namespace Heijden.DNS
{
    public class AnswerRR
    {
        public Record RECORD;
    }

    /// <summary>Data of an answer; a record of a type not read here stays a plain Record.</summary>
    public class Record
    {
    }

    public class RecordSRV : Record
    {
        public ushort PRIORITY;
        public ushort WEIGHT;
        public ushort PORT;
        public string TARGET;
    }
}

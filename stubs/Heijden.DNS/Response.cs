// Stand-in for the Heijden.DNS resolver library, written for this project: a DNS reply.
using System.Collections.Generic;

namespace Heijden.DNS
{
    public class Response
    {
        /// <summary>Empty when the query succeeded.</summary>
        public string Error = "";

        public List<AnswerRR> Answers = new List<AnswerRR>();
    }
}

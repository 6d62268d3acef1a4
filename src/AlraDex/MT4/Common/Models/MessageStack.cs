/*
 * Holds a public, mutable list of messages that starts out empty.
 */
using System.Collections.Generic;

namespace AlraDex.MT4.Common.Models
{
    public class MessageStack
    {
        public List<Message> Messages = new List<Message>();
    }
}

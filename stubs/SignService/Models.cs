// Stand-in for the e-signature service's REST API v5: in-memory records (users, documents,
// templates, agreements) and the agreement's send/sign/recall life cycle.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SignService
{
    internal sealed class User
    {
        public string Id, Email, FirstName, LastName;
    }

    internal sealed class StoredDocument
    {
        public string Id, Name, MimeType;
        public byte[] Bytes;

        public bool IsText => MimeType != null && MimeType.StartsWith("text/plain", StringComparison.OrdinalIgnoreCase);
    }

    internal sealed class LibraryDocument
    {
        public string Id, Name, Owner, SharingMode;
        public List<string> TemplateTypes = new List<string>();
        public List<StoredDocument> Documents = new List<StoredDocument>();
    }

    internal sealed class AuditEvent
    {
        public DateTime Time;
        public string Text;
    }

    internal sealed class Signature
    {
        public string Email;
        public DateTime Time;
        public List<KeyValuePair<string, string>> Values;
    }

    internal sealed class ParticipantSet
    {
        public string Email, Status;
        public string[] Roles;
    }

    internal sealed class Agreement
    {
        /// <summary>
        /// Only these four statuses ever occur here; states the service also reports, such as an
        /// expired agreement, never arise.
        /// </summary>
        public const string Draft = "DRAFT", OutForSignature = "OUT_FOR_SIGNATURE", Signed = "SIGNED", Recalled = "RECALLED";

        public string Id, Name, Message, ExternalId, Sender;
        public string Status = Draft;
        public DateTime Created;
        public DateTime? Sent;
        public List<StoredDocument> Documents = new List<StoredDocument>();
        public List<KeyValuePair<string, string>> MergeFields = new List<KeyValuePair<string, string>>();
        public List<string> Recipients = new List<string>();
        public List<Signature> Signatures = new List<Signature>();
        public List<AuditEvent> Events = new List<AuditEvent>();

        /// <summary>The recipient whose turn it is, or null when not out for signature.</summary>
        public string CurrentSigner => Status == OutForSignature ? Recipients[Signatures.Count] : null;

        public static bool SameEmail(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public bool Involves(string email) => SameEmail(Sender, email) || Recipients.Any(r => SameEmail(r, email));

        public void AddEvent(DateTime time, string text) => Events.Add(new AuditEvent { Time = time, Text = text });

        /// <summary>
        /// Recipients sign one at a time in list order, with CurrentSigner indexed by the signature
        /// count; the service's parallel signing is not modelled.
        /// </summary>
        public void Send(List<string> recipients, DateTime now)
        {
            Recipients = recipients;
            Sent = now;
            Status = OutForSignature;
            AddEvent(now, "Sent by " + Sender + " for signature to " + string.Join(", ", recipients));
        }

        public void Sign(string email, List<KeyValuePair<string, string>> values, DateTime now)
        {
            Signatures.Add(new Signature { Email = email, Time = now, Values = values });
            AddEvent(now, "Signed by " + email);
            if (Signatures.Count == Recipients.Count)
            {
                Status = Signed;
                AddEvent(now, "Agreement completed");
            }
        }

        public void Recall(string email, DateTime now)
        {
            Status = Recalled;
            AddEvent(now, "Recalled by " + email);
        }

        /// <summary>Merge fields as sent, overridden and extended by what signers filled in, in order.</summary>
        public List<KeyValuePair<string, string>> FormValues()
        {
            var names = new List<string>();
            var values = new Dictionary<string, string>();
            foreach (var pair in MergeFields.Concat(Signatures.SelectMany(s => s.Values)))
            {
                if (!values.ContainsKey(pair.Key)) names.Add(pair.Key);
                values[pair.Key] = pair.Value;
            }
            return names.Select(n => new KeyValuePair<string, string>(n, values[n])).ToList();
        }

        /// <summary>Participant sets in signing order, with the sender's own set first unless the sender signs.</summary>
        public List<ParticipantSet> ParticipantSets()
        {
            var sets = new List<ParticipantSet>();
            if (Sent == null)
            {
                sets.Add(new ParticipantSet { Email = Sender, Roles = new[] { "SENDER" }, Status = Status });
                return sets;
            }
            bool final = Status == Signed || Status == Recalled;
            int turn = Signatures.Count;
            if (!Recipients.Any(r => SameEmail(r, Sender)))
                sets.Add(new ParticipantSet { Email = Sender, Roles = new[] { "SENDER" }, Status = final ? Status : OutForSignature });
            for (int i = 0; i < Recipients.Count; i++)
            {
                bool isSender = SameEmail(Recipients[i], Sender);
                string status = final ? Status
                    : i == turn ? "WAITING_FOR_MY_SIGNATURE"
                    : isSender ? OutForSignature
                    : i < turn ? Signed : "NOT_YET_VISIBLE";
                sets.Add(new ParticipantSet { Email = Recipients[i], Roles = isSender ? new[] { "SENDER", "SIGNER" } : new[] { "SIGNER" }, Status = status });
            }
            return sets;
        }
    }
}

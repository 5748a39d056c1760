using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyvanix.Cobitto;
using Xunit;

namespace Tests.Library;

public class DocumentRegistryTests
{
    static DocumentLink Link(string name, string keywords, Gender gender, int order = 0)
    {
        return new DocumentLink { Id = Guid.NewGuid(), Name = name, Keywords = keywords, Gender = gender, Order = order, Version = new Version(1, 0) };
    }

    [Fact]
    public void WrittenLinksReadBackTheSame()
    {
        var links = new List<DocumentLink>
        {
            new DocumentLink
            {
                Id = Guid.NewGuid(), Name = "Cap", NameVisible = false, Semantics = "head", Keywords = "hat,red", SearchKeywords = "cap",
                Gender = Gender.Female, Version = new Version(2, 1, 3), LastUpdated = new DateTime(2014, 1, 2, 3, 4, 5), Order = 4, Amount = 9, FileName = "cap.cosv",
            },
            Link("Shoes", null, Gender.Both),
        };
        Func<DocumentLink, string> describe = l => string.Join(" ", l.Id, l.Name, l.NameVisible, l.Semantics, l.Keywords, l.SearchKeywords, l.Gender, l.Version, l.LastUpdated.Ticks, l.Order, l.Amount, l.FileName);

        // The text form is what the app keeps; the stream form is the registry file.
        var fromText = DocumentRegistryReader.Read(new DocumentRegistry { Items = links }.ToXmlString());
        DocumentRegistry fromStream;
        using (var stream = new MemoryStream())
        {
            DocumentRegistryWriter.Write(stream, new DocumentRegistry { Items = links });
            stream.Position = 0;
            fromStream = DocumentRegistryReader.Read(stream);
        }

        Assert.Equal(links.Select(describe), fromText.Items.Select(describe));
        Assert.Equal(links.Select(describe), fromStream.Items.Select(describe));
    }

    [Fact]
    public void SearcherSelectsByKeywordsAndGender()
    {
        var items = new List<DocumentLink>
        {
            Link("Skirt", "bottom,long", Gender.Female, 2),
            Link("Jeans", "bottom,long", Gender.Both, 1),
            Link("Shorts", "bottom,short", Gender.Male),
            Link("Kilt", "bottom,long", Gender.Male, 1),
            Link("Hat", "top", Gender.Both),
            Link("Nothing", null, Gender.Both),
        };

        Func<List<DocumentLink>, string[]> names = list => list.Select(l => l.Name).ToArray();
        // Sorted by Order, then Name.
        Assert.Equal(new[] { "Jeans", "Kilt", "Skirt" }, names(items.Matches(new[] { "bottom", "long" }, null)));
        Assert.Equal(new[] { "Jeans", "Skirt" }, names(items.Matches(Gender.Female, new[] { "bottom" }, new[] { "short" })));
        Assert.Equal(new[] { "Jeans", "Kilt" }, names(items.Matches(Gender.Male, new[] { "long" }, null)));
        Assert.Equal(new[] { "Skirt", "Jeans", "Kilt" }, names(items.Matches(Gender.Both, new[] { "long" }, null, false)));
        Assert.Empty(items.Matches(Gender.None, new[] { "bottom" }, null));
    }
}

/*
 * Builds a document with its type, owner, edit lock and status rows, then checks what
 * DocumentWrapper derives from them. It also checks that this state survives DataContract
 * serialization, and that a wrapper for a missing id is dropped from search results.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Xunit;

namespace RDMSSystemEngine.Tests
{
    [Collection("Database")]
    public class DocumentWrapperTests
    {
        [Fact]
        public void WrapperShowsTypeAuthorLockSignatureAndArchiveState()
        {
            var type = DatabaseFixture.Add(new documenttype { name = "Orders" });
            var author = DatabaseFixture.Add(new user { user_name = "maria", first_name = "Maria", last_name = "Ionescu" });
            var editor = DatabaseFixture.Add(new user { user_name = "dan", first_name = "Dan", last_name = "Popa" });
            // The title " Order/12 " is expected back as documentName "Order12.pdf", with the
            // slash and spaces removed and a lowercase pdf extension.
            var document = DatabaseFixture.Add(new document
            {
                doc_title = " Order/12 ", file_type = "PDF", internal_file_name = "a1.pdf.p7s",
                document_type_id = type.id, owner_user_id = author.id, created = 1700000000
            });
            // A lock row held by another user makes IsInEdit true, and InEditBy gives that user's
            // first and last name.
            DatabaseFixture.Add(new documentslockstate { doc_id = document.id, user_id = editor.id });
            // Status 0 is read as archiving in progress and archived, but not archived
            // successfully.
            DatabaseFixture.Add(new documents_status { doc_id = document.id, status = 0 });

            var wrapper = new DocumentWrapper(document.id);

            Assert.Equal("Orders", wrapper.DocType);
            Assert.Equal("Maria Ionescu", wrapper.CreatedBy);
            Assert.True(wrapper.IsInEdit);
            Assert.Equal("Dan Popa", wrapper.InEditBy);
            Assert.True(wrapper.IsSigned);
            Assert.True(wrapper.ArhiveInProgress && wrapper.Arhived && !wrapper.ArhivedSuccessfully);
            Assert.Equal(Time.ToDateTime(1700000000L), wrapper.CreatedAsDateTime);
            Assert.Equal("Order12.pdf", wrapper.documentName);

            var serializer = new DataContractSerializer(typeof(DocumentWrapper));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, wrapper);
                stream.Position = 0;
                var copy = (DocumentWrapper)serializer.ReadObject(stream);
                Assert.Equal("Order12.pdf", copy.documentName);
                // NotInEdit is the inverse of IsInEdit after the round trip too.
                Assert.True(copy.IsInEdit && !copy.NotInEdit && copy.Arhived);
            }

            // An id 1000 past the new document has no row, but the wrapper still constructs:
            // DocumentStillExists is false and the archive status is -1.
            var missing = new DocumentWrapper(document.id + 1000);
            Assert.False(missing.DocumentStillExists);
            Assert.Equal(-1, missing.ArhiveDocState.status);
            // Of the two wrappers only the existing one is kept in the collection.
            Assert.Single(new SearchResultCollection(new List<DocumentWrapper> { wrapper, missing }, 2, "order").Collection);
        }
    }
}

/*
 * Checks that the download and update programs' UpdateUtil classes agree. The same GBK text must
 * encrypt to identical bytes in both, and each must decrypt the other's base64-encoded output back
 * to the original.
 */
using System;
using Xunit;

namespace Tests
{
    public class CryptTests
    {
        [Fact]
        public void EachProgramDecryptsWhatEitherEncrypts()
        {
            string text = "<INPUT><NSRSBH>税号</NSRSBH><DQBH>浙江</DQBH></INPUT>";
            byte[] fromDownload = new download.UpdateUtil().getEncrptByteData(text);
            byte[] fromUpdate = new update.UpdateUtil().getEncrptByteData(text);
            // Identical ciphertexts show that both use the same key, IV, mode and padding.
            Assert.Equal(fromDownload, fromUpdate);
            Assert.Equal(text, new download.UpdateUtil().getDecrptData(Convert.ToBase64String(fromUpdate)));
            Assert.Equal(text, new update.UpdateUtil().getDecrptData(Convert.ToBase64String(fromDownload)));
        }
    }
}

/*
 * Signs, encrypts and decrypts byte arrays as PKCS#7 messages through CryptoAPI, with a
 * verify-only context of the GOST 2001 provider type acquired first in each method. Each method
 * fills a native parameter structure, calls the native routine, copies the output into a managed
 * array and releases the context. Outcomes come back as a bool plus a CryptoError out value. Out
 * arrays start empty, so callers get a non-null array even on failure. The methods share no state,
 * and some native failures also show a message box.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;
using System.Windows;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace CheckReportClient.Crypto
{
    public static class Operations
    {
        /// <summary>
        /// Builds a signed message over dataToSign with the certificate given as encoded bytes.
        /// sType == Detached yields a signature without embedded content; otherwise the content is
        /// embedded. The signer certificate is included in the message, and hashing uses the GOST R
        /// 34.11/34.10 identifier. An empty dataToSign throws at the size computation, because
        /// element 0 is read to get the element size.
        /// </summary>
        public static bool SignByte(byte[] dataToSign, SignType sType, byte[] certificate, out byte[] signedData, out CryptoError error)
        {
            bool result = false;
            // Unknown is overwritten on every path that reaches the return.
            error = CryptoError.Unknown;
            signedData = new byte[0];

            X509Certificate2 Cert = new X509Certificate2(certificate);

            //Кодируем сообщение
            UInt32 MsgEncodingType = PkcsUtils.X509_ASN_ENCODING | PkcsUtils.PKCS_7_ASN_ENCODING;

            IntPtr hCryptProv = IntPtr.Zero;//CSPHandle
            IntPtr pSigningCert = IntPtr.Zero;// CertificateParam            

            //Формируем структуру для подписи сообщения
            IntPtr[] pbToBeSignedStructProp = new IntPtr[1];
            int[] cbToBeSignedStructProp = new int[1];

            IntPtr pbToBeSigned = IntPtr.Zero;

            CryptoApi.CRYPT_SIGN_MESSAGE_PARA signPara = new CryptoApi.CRYPT_SIGN_MESSAGE_PARA();

            // One extra element is allocated and zero-filled by LMEM_ZEROINIT; a 10-byte input
            // gets 11 bytes, since SizeOf(byte) is 1.
            int pcbToBeSigned = (dataToSign.Length + 1) * System.Runtime.InteropServices.Marshal.SizeOf(dataToSign[0]);
            pbToBeSigned = CryptoApi.LocalAlloc_NoSafeHandle(0x0040, pcbToBeSigned);    // 0x0040 - LMEM_ZEROINIT            
            // The native copy is what CryptSignMessage reads; it is freed after the context block
            // whatever the outcome.
            System.Runtime.InteropServices.Marshal.Copy(dataToSign, 0, pbToBeSigned, dataToSign.Length);
            

            // hCryptProv is not placed into signPara, so this context only gates the signing step
            // and is released afterwards.
            if (CryptoApi.CryptAcquireContext(ref hCryptProv, null, null, Convert.ToUInt32(CryptoApi.ProviderType.PROV_GOST_2001_DH), CryptoApi.ContextFlags.CRYPT_VERIFYCONTEXT))
            {
                pSigningCert = Cert.Handle;

                pbToBeSignedStructProp[0] = pbToBeSigned;
                // The length passed is the data length without the extra zero byte, so that byte
                // is not signed.
                cbToBeSignedStructProp[0] = System.Runtime.InteropServices.Marshal.SizeOf(dataToSign[0]) * dataToSign.Length;                

                signPara.pSigningCert = pSigningCert;
                signPara.dwMsgEncodingType = MsgEncodingType;
                signPara.HashAlgorithm.pszObjId = CryptoApi.szOID_CP_GOST_R3411_R3410;
                signPara.HashAlgorithm.Parameters.cbData = 0;
                signPara.HashAlgorithm.Parameters.pbData = IntPtr.Zero;
                signPara.pvHashAuxInfo = IntPtr.Zero;
                signPara.cMsgCert = 1;

                // rgpMsgCert must point to an array of certificate-context pointers; the pinned
                // value holds pSigningCert, giving the one-element array that cMsgCert = 1
                // declares. The pin must outlive CryptSignMessage and is freed after it.
                System.Runtime.InteropServices.GCHandle pinnedArray = System.Runtime.InteropServices.GCHandle.Alloc(pSigningCert, System.Runtime.InteropServices.GCHandleType.Pinned);
                signPara.rgpMsgCert = pinnedArray.AddrOfPinnedObject();

                signPara.cMsgCrl = 0;
                signPara.cAuthAttr = 0;
                signPara.dwInnerContentType = 0;
                signPara.cUnauthAttr = 0;
                signPara.dwFlags = 0;        
                signPara.pvHashAuxInfo = IntPtr.Zero;
                signPara.rgAuthAttr = IntPtr.Zero;
                // cbSize depends only on the struct type, so setting it last changes nothing.
                signPara.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(signPara);

                int len;

                // Capacity is the data length plus 30000 bytes, e.g. 31000 for a 1000-byte input;
                // an output larger than that makes the call fail and reports CantSign.
                byte[] pbSignedBlob = new byte[(dataToSign.Length + 30000) * System.Runtime.InteropServices.Marshal.SizeOf(dataToSign[0])];

                // len carries the capacity in and the written size out.
                len = (dataToSign.Length + 30000) * System.Runtime.InteropServices.Marshal.SizeOf(dataToSign[0]);

                // One message part is signed: the single buffer and length set above.
                if (CryptoApi.CryptSignMessage(ref signPara, sType == SignType.Detached, 1, pbToBeSignedStructProp, cbToBeSignedStructProp, pbSignedBlob, ref len))
                {
                    byte[] signed1 = new byte[len];
                    // Only the first len bytes are real output; the rest of the oversized buffer
                    // is dropped.
                    for (int i = 0; i < len; i++)
                    {
                        signed1[i] = pbSignedBlob[i];
                    }

                    signedData = signed1;
                    result = true;
                    error = CryptoError.None;
                }
                else
                {
                    // The last Win32 error is shown as text before CantSign is reported.
                    System.Windows.MessageBox.Show(new Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error()).Message);
                    error = CryptoError.CantSign;
                }

                pinnedArray.Free();
                CryptoApi.CryptReleaseContext(hCryptProv, 0);
            }
            else
                error = CryptoError.CryptoNotInitialized;

            CryptoApi.LocalFree(pbToBeSigned);
            // The certificate was created here from bytes, so this method disposes it.
            Cert.Dispose();
            
            return result;
        }

        /// <summary>
        /// Envelopes dataToCrypt for the single recipient certToCrypt using the GOST 28147 content
        /// algorithm. The first call passes a null buffer to learn the size; the second fills a
        /// buffer of that size. If only the second call fails, false is returned with the error
        /// left as Unknown. The caller keeps ownership of certToCrypt.
        /// </summary>
        public static bool EncryptBytes(byte[] dataToCrypt, X509Certificate2 certToCrypt, out byte[] cryptedData, out CryptoError error)
        {
            bool result = false;
            error = CryptoError.Unknown;
            cryptedData = new byte[0];
            
            IntPtr hProv = IntPtr.Zero;
            IntPtr[] rgpRecipientCerts = new IntPtr[1];

            int cbEncoded = 0;

            if (CryptoApi.CryptAcquireContext(ref hProv, null, null, Convert.ToUInt32(Crypto.CryptoApi.ProviderType.PROV_GOST_2001_DH), CryptoApi.ContextFlags.CRYPT_VERIFYCONTEXT))
            {
                // One recipient entry matches the count of 1 passed to both calls.
                rgpRecipientCerts[0] = certToCrypt.Handle;

                CryptoApi.CRYPT_ALGORITHM_IDENTIFIER encryptionAlgorithm = new CryptoApi.CRYPT_ALGORITHM_IDENTIFIER();
                encryptionAlgorithm.pszObjId = CryptoApi.szOID_CP_GOST_28147;

                CryptoApi.CRYPT_ENCRYPT_MESSAGE_PARA encryptPara = new CryptoApi.CRYPT_ENCRYPT_MESSAGE_PARA();
                encryptPara.cbSize = Marshal.SizeOf(encryptPara);
                encryptPara.dwMsgEncodingType = PkcsUtils.X509_ASN_ENCODING | PkcsUtils.PKCS_7_ASN_ENCODING;
                // Unlike signing, the acquired context is handed to the native routine here.
                encryptPara.hCryptProv = hProv;
                encryptPara.ContentEncryptionAlgorithm = encryptionAlgorithm;
                encryptPara.dwFlags = 0;
                encryptPara.pvEncryptionAuxInfo = IntPtr.Zero;
                encryptPara.dwInnerContentType = 0;

                if (CryptoApi.CryptEncryptMessage(ref encryptPara, 1, rgpRecipientCerts, dataToCrypt, dataToCrypt.Length, null, ref cbEncoded) == true)
                {
                    byte[] encryptedBuf = new byte[cbEncoded];

                    if (CryptoApi.CryptEncryptMessage(ref encryptPara, 1, rgpRecipientCerts, dataToCrypt, dataToCrypt.Length, encryptedBuf, ref cbEncoded) == true)
                    {
                        cryptedData = encryptedBuf;
                        error = CryptoError.None;
                        result = true;
                    }
                }
                else
                {
                    error = CryptoError.CantEcrypt;
                    // Win32Exception() without arguments takes the last Win32 error; only its
                    // numeric code is shown.
                    System.Windows.MessageBox.Show(new System.ComponentModel.Win32Exception().NativeErrorCode.ToString());
                }

                // Released whether or not encryption succeeded.
                CryptoApi.CryptReleaseContext(hProv, 0);
            }
            else
                error = CryptoError.CryptoNotInitialized;            

            return result;
        }


        /// <summary>
        /// Decrypts an enveloped message, with the native routine searching the current user's
        /// personal store for the recipient certificate. It uses the same size-query-then-fill
        /// pattern. A failed size query reports CantUncrypt; a failed second call returns false
        /// with the error left as Unknown.
        /// </summary>
        public static bool UncryptBytes(byte[] dataToUncrypt, out byte[] uncryptedData, out CryptoError error)
        {
            error = CryptoError.Unknown;
            uncryptedData = new byte[0];

            UInt32 msgAndCertEncodingType = PkcsUtils.X509_ASN_ENCODING | PkcsUtils.PKCS_7_ASN_ENCODING;
            IntPtr hProv = IntPtr.Zero;
            int cbDecoded = 0;

            CryptoApi.CRYPT_DECRYPT_MESSAGE_PARA decryptPara = new CryptoApi.CRYPT_DECRYPT_MESSAGE_PARA();
            byte[] encryptedBuf;

            byte[] buf = dataToUncrypt;
            int count = dataToUncrypt.Length;
            
            X509Store store;

            IntPtr hCryptProv = IntPtr.Zero;            
            
            // Returns before the store is opened, so nothing else needs releasing on this path.
            if (!CryptoApi.CryptAcquireContext(ref hCryptProv, null, null, Convert.ToUInt32(Crypto.CryptoApi.ProviderType.PROV_GOST_2001_DH), CryptoApi.ContextFlags.CRYPT_VERIFYCONTEXT))
            {
                error = CryptoError.CryptoNotInitialized;
                return false;
            }

            // Read-only access is enough for lookup; the store is closed on every exit after this
            // point.
            store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            decryptPara.cbSize = Marshal.SizeOf(decryptPara);
            decryptPara.dwMsgAndCertEncodingType = msgAndCertEncodingType;
            decryptPara.cCertStore = 1;

            // rghCertStore must point to an array of store handles; pinning gives an address, and
            // the explicit write below puts the handle there, matching cCertStore = 1.
            GCHandle pinnedArray = GCHandle.Alloc(store.StoreHandle, GCHandleType.Pinned);

            decryptPara.rghCertStore = pinnedArray.AddrOfPinnedObject();
            Marshal.WriteIntPtr(decryptPara.rghCertStore, store.StoreHandle);

            // A null output buffer makes the first call a size query into cbDecoded.
            encryptedBuf = null;

            if (!CryptoApi.CryptDecryptMessage(ref decryptPara, buf, count, encryptedBuf, ref cbDecoded, hProv))
            {
                error = CryptoError.CantUncrypt;
                // Each failure exit frees the pin, closes the store and releases the context
                // before returning.
                pinnedArray.Free();
                store.Close();
                CryptoApi.CryptReleaseContext(hCryptProv, 0);
                return false;
            }

            // The size from the first call is an upper bound; the second call writes the real
            // decoded length into cbDecoded, and the result is cut to it.
            encryptedBuf = new byte[cbDecoded];

            if (!CryptoApi.CryptDecryptMessage(ref decryptPara, buf, count, encryptedBuf, ref cbDecoded, hProv))
            {
                pinnedArray.Free();
                store.Close();
                CryptoApi.CryptReleaseContext(hCryptProv, 0);
                return false;
            }

            Array.Resize(ref encryptedBuf, cbDecoded);
            pinnedArray.Free();
            store.Close();
            error = CryptoError.None;

            CryptoApi.CryptReleaseContext(hCryptProv, 0);

            // Assigned only after all cleanup, so a non-empty result always means success.
            uncryptedData = encryptedBuf;

            return true;
        }
    }
}

using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Symmetric text encryption using one key and vector shared by every call, plus an MD5 hex helper.
/// </summary>
public static class Cifrado
{
    // Valores fijos de la llave y el vector, y de los tamaños de la clave y el vector
    // El tamaño del vector siempre es fijo. El tamaño de la clave puede variar entre 16 y 32
    private static readonly int tamanyoClave = 32;
    private static readonly int tamanyoVector = 16; // Siempre es 16
    private static readonly string Clave = "REPLACE_WITH_ENCRYPTION_KEY";
    private static readonly string Vector = "REPLACE_WITH_ENCRYPTION_IV";

    // Se transforman los valores de Clave y Vector a un array de bytes
    private static byte[] Key = Encoding.UTF8.GetBytes(Clave);
    private static byte[] IV = Encoding.UTF8.GetBytes(Vector);

    /// <summary>
    /// Metodo que cifra un texto que se le otorga como parámetro.
    /// </summary>
    /// <param name="txtPlano">Cadena de texto a cifrar</param>
    /// <returns>Retorna un cadena que representa el texto en Base64</returns>
    public static String CifradoTexto(String txtPlano) {

        // Se asegura que los tamanyos de la clave y el vector sean correctos.
        Array.Resize(ref Key, Cifrado.tamanyoClave);
        // Resize truncates or pads with zero bytes to exactly 32 and 16 bytes. The fields are
        // static, so the first call fixes their length for all later calls.
        Array.Resize(ref IV, Cifrado.tamanyoVector);

        // Rijndael.Create defaults to a 128-bit block with CBC and PKCS7 padding. The 16-byte
        // vector therefore matches the block, and the 32-byte key gives a 256-bit key.
        Rijndael algoritmoCifrado = Rijndael.Create();

        MemoryStream memStream = new MemoryStream();
        CryptoStream cryptStream = new CryptoStream(memStream, algoritmoCifrado.CreateEncryptor(Key, IV), CryptoStreamMode.Write);
        var textoPlanoConvertido = Encoding.UTF8.GetBytes(txtPlano);
        cryptStream.Write(textoPlanoConvertido, 0, textoPlanoConvertido.Length);
        // FlushFinalBlock writes the padded last block. Reading memStream before this call would
        // lose the tail of the ciphertext.
        cryptStream.FlushFinalBlock();

        var sResultado = memStream.ToArray();
        memStream.Close();
        cryptStream.Close();

        // Example: empty input still yields one padded 16-byte block, which is 24 Base64
        // characters.
        return Convert.ToBase64String(sResultado);
    }

    /// <summary>
    /// Metodo que se encarga de descifrar una cadena que representa un valor en Base64
    /// </summary>
    /// <param name="txtCifrado">Cadena con el valor cifrado</param>
    public static String DescifradoTexto(String txtCifrado) {
        // Se asegura que los tamanyos de la clave y el vector sean correctos.
        Array.Resize(ref Key, Cifrado.tamanyoClave);
        Array.Resize(ref IV, Cifrado.tamanyoVector);

        // Se obtiene un nuevo array de bytes apartir del valor de la cadena cifrada
        var aResultado = Convert.FromBase64String(txtCifrado);

        // Se crea un array de bytes con el tamaño del valor cifrado
        var descifradoTexto = new Byte[aResultado.Length];

        Rijndael algoritmoCifrado = Rijndael.Create();
        MemoryStream memStream = new MemoryStream(aResultado);


        CryptoStream cryptStream = new CryptoStream(memStream, algoritmoCifrado.CreateDecryptor(Key, IV), CryptoStreamMode.Read);
        // Padding means the plaintext is never longer than the ciphertext, so the buffer always
        // fits. lon is the count actually produced, and it is shorter once the padding is
        // stripped.
        var lon = cryptStream.ReadAtLeast(descifradoTexto, descifradoTexto.Length, false);

        memStream.Close();
        cryptStream.Close();

        // Only the first lon bytes are decoded; the rest of the buffer is ignored.
        var txtPlano = Encoding.UTF8.GetString(descifradoTexto, 0, lon);
        return txtPlano;
    }

    /// <summary>
    /// Metodo para generar el código MD5
    /// </summary>
    public static string GetMD5Hash(string input)
    {
        var x = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] bs = System.Text.Encoding.UTF8.GetBytes(input);
        bs = x.ComputeHash(bs);
        var s = new StringBuilder();
        foreach (byte b in bs)
        {
            // x2 gives two lowercase hex digits per byte, so the 16-byte hash becomes 32
            // characters.
            s.Append(b.ToString("x2").ToLower());
        }
        return s.ToString();
    }
}

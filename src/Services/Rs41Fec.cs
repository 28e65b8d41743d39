/*
 * Repairs an RS41 frame in place. It splits the frame into its two interleaved codewords, decodes
 * each over GF(256), and writes them back only when both succeed. The static constructor builds
 * exponent and logarithm tables, which Multiply and Divide use for field arithmetic. TryCorrect
 * computes syndromes, then finds the error locator with Berlekamp–Massey and locates errors by
 * testing every position. It then solves for error values by Gaussian elimination and finally
 * verifies the corrected codeword.
 */
namespace RealSonde.Services;

/// <summary>
/// RS41 frame correction. The frame carries two interleaved Reed-Solomon (255,231)
/// codewords, each correcting up to 12 byte errors. A correction is accepted only
/// when all syndromes of the repaired codeword are zero.
/// </summary>
internal static class Rs41Fec
{
    private const int N = 255;
    private const int Parity = 24;
    private const int Message = 231;

    /// <summary>
    /// Twice the field period, so Exp[Log[x] + Log[y]] needs no modulo; the largest index used is
    /// 254 + 254 = 508.
    /// </summary>
    private static readonly byte[] Exp = new byte[512];
    /// <summary>
    /// Log[0] is left unset; Multiply and Divide test for zero before using it.
    /// </summary>
    private static readonly byte[] Log = new byte[256];

    static Rs41Fec()
    {
        // Successive powers of α = 2 are reduced by 0x11D whenever the shift carries into bit 8,
        // filling both tables for exponents 0 to 254.
        int value = 1;
        for (int i = 0; i < N; i++)
        {
            Exp[i] = (byte)value;
            Log[value] = (byte)i;
            value <<= 1;
            if ((value & 0x100) != 0)
                value ^= 0x11D;
        }
        for (int i = N; i < Exp.Length; i++)
            Exp[i] = Exp[i - N];
    }

    private static byte Multiply(byte x, byte y)
    {
        if (x == 0 || y == 0)
            return 0;
        return Exp[Log[x] + Log[y]];
    }

    private static byte Divide(byte x, byte y)
    {
        if (y == 0)
            throw new DivideByZeroException();
        if (x == 0)
            return 0;
        // Negative exponents wrap by N because α^255 = 1.
        int exponent = Log[x] - Log[y];
        return Exp[exponent < 0 ? exponent + N : exponent];
    }

    internal static bool TryRepair(byte[] frame, out int changedBytes)
    {
        changedBytes = 0;
        if (frame.Length < 320)
            return false;

        var even = new byte[N];
        var odd = new byte[N];
        // Parity of the even codeword sits at frame bytes 8 to 31 and of the odd codeword at 32 to
        // 55; both become codeword positions 0 to 23.
        for (int i = 0; i < Parity; i++)
        {
            even[i] = frame[8 + i];
            odd[i] = frame[32 + i];
        }
        // Message bytes alternate from offset 56, even codeword first. In a 320-byte frame only i
        // up to 131 fits, so later positions stay zero and act as a shortened code. A 518-byte
        // frame fills all 231 message positions.
        for (int i = 0; i < Message; i++)
        {
            int evenOffset = 56 + 2 * i;
            if (evenOffset < frame.Length)
                even[Parity + i] = frame[evenOffset];
            if (evenOffset + 1 < frame.Length)
                odd[Parity + i] = frame[evenOffset + 1];
        }

        // If either codeword fails, the frame is left untouched, even though the even copy may
        // already have been modified.
        if (!TryCorrect(even, out int evenChanges) || !TryCorrect(odd, out int oddChanges))
            return false;
        changedBytes = evenChanges + oddChanges;

        for (int i = 0; i < Parity; i++)
        {
            frame[8 + i] = even[i];
            frame[32 + i] = odd[i];
        }
        for (int i = 0; i < Message; i++)
        {
            int evenOffset = 56 + 2 * i;
            if (evenOffset < frame.Length)
                frame[evenOffset] = even[Parity + i];
            if (evenOffset + 1 < frame.Length)
                frame[evenOffset + 1] = odd[Parity + i];
        }
        return true;
    }

    /// <summary>Decodes one 255-byte codeword, correcting up to 12 byte errors.</summary>
    private static bool TryCorrect(byte[] codeword, out int changes)
    {
        changes = 0;
        var syndromes = new byte[Parity];
        bool dirty = false;
        // Syndrome i evaluates the codeword as a polynomial at α^i, with codeword[j] as the
        // coefficient of x^j. If all syndromes are zero, no error is detectable.
        for (int i = 0; i < Parity; i++)
        {
            byte value = 0;
            byte point = Exp[i];
            byte power = 1;
            for (int j = 0; j < N; j++)
            {
                value ^= Multiply(codeword[j], power);
                power = Multiply(power, point);
            }
            syndromes[i] = value;
            if (value != 0)
                dirty = true;
        }
        if (!dirty)
            return true;

        // Berlekamp–Massey state: c is the current error locator and b the locator before the last
        // length change. gap counts the steps since that change, and lastNonzero holds the
        // discrepancy at that change.
        var c = new byte[Parity + 1];
        var b = new byte[Parity + 1];
        c[0] = b[0] = 1;
        int locatorDegree = 0;
        int gap = 1;
        byte lastNonzero = 1;

        for (int step = 0; step < Parity; step++)
        {
            byte discrepancy = syndromes[step];
            for (int i = 1; i <= locatorDegree; i++)
                discrepancy ^= Multiply(c[i], syndromes[step - i]);
            if (discrepancy == 0)
            {
                gap++;
                continue;
            }

            var previous = (byte[])c.Clone();
            // Cancels the discrepancy by subtracting a scaled, shifted copy of b; in this field
            // both addition and subtraction are XOR.
            byte scale = Divide(discrepancy, lastNonzero);
            for (int i = 0; i + gap < c.Length; i++)
                c[i + gap] ^= Multiply(scale, b[i]);

            // The locator length must grow when twice its degree does not exceed the step; the old
            // locator then becomes the new b.
            if (2 * locatorDegree <= step)
            {
                locatorDegree = step + 1 - locatorDegree;
                b = previous;
                lastNonzero = discrepancy;
                gap = 1;
            }
            else
            {
                gap++;
            }
        }

        // More than 12 errors exceeds what 24 parity symbols can correct, so the codeword is
        // rejected.
        if (locatorDegree < 1 || locatorDegree > 12)
            return false;

        // Chien search: position p is in error when the locator vanishes at α^(-p).
        var positions = new System.Collections.Generic.List<int>(locatorDegree);
        for (int position = 0; position < N; position++)
        {
            // α^(-p) is computed as α^(255-p); the modulo maps position 0 to Exp[0] = 1.
            byte point = Exp[(N - position) % N];
            byte value = 0;
            byte power = 1;
            for (int i = 0; i <= locatorDegree; i++)
            {
                value ^= Multiply(c[i], power);
                power = Multiply(power, point);
            }
            if (value == 0)
                positions.Add(position);
        }
        // A root count that differs from the degree means the locator does not describe a
        // correctable pattern.
        if (positions.Count != locatorDegree)
            return false;

        // The syndromes satisfy S_j = Σ Y_k·X_k^j; solve for the error values Y_k.
        var matrix = new byte[locatorDegree, locatorDegree + 1];
        for (int row = 0; row < locatorDegree; row++)
        {
            for (int column = 0; column < locatorDegree; column++)
                matrix[row, column] = Exp[row * positions[column] % N];
            matrix[row, locatorDegree] = syndromes[row];
        }

        // Gauss–Jordan elimination, swapping rows when a pivot is zero; a singular system rejects
        // the codeword.
        for (int pivot = 0; pivot < locatorDegree; pivot++)
        {
            int found = pivot;
            while (found < locatorDegree && matrix[found, pivot] == 0)
                found++;
            if (found == locatorDegree)
                return false;
            if (found != pivot)
            {
                for (int column = pivot; column <= locatorDegree; column++)
                    (matrix[pivot, column], matrix[found, column]) = (matrix[found, column], matrix[pivot, column]);
            }

            byte inverse = Divide(1, matrix[pivot, pivot]);
            for (int column = pivot; column <= locatorDegree; column++)
                matrix[pivot, column] = Multiply(matrix[pivot, column], inverse);
            for (int row = 0; row < locatorDegree; row++)
            {
                if (row == pivot)
                    continue;
                byte factor = matrix[row, pivot];
                if (factor == 0)
                    continue;
                for (int column = pivot; column <= locatorDegree; column++)
                    matrix[row, column] ^= Multiply(factor, matrix[pivot, column]);
            }
        }

        // After elimination the last column holds each error value, which is XORed onto its
        // located position.
        for (int i = 0; i < locatorDegree; i++)
            codeword[positions[i]] ^= matrix[i, locatorDegree];

        // Recomputing all syndromes rejects a miscorrection that passed the earlier checks.
        for (int i = 0; i < Parity; i++)
        {
            byte value = 0;
            byte power = 1;
            byte point = Exp[i];
            for (int j = 0; j < N; j++)
            {
                value ^= Multiply(codeword[j], power);
                power = Multiply(power, point);
            }
            if (value != 0)
                return false;
        }

        changes = locatorDegree;
        return true;
    }
}

/*
 * Each test sets the static key that Superpro holds, either attaching a blank 64-cell key or
 * detaching it, and then calls SuperproUtil. The tests check round trips for single cells and runs
 * of cells. They also check that failures throw SuperproException whose message is an MSG_ERROR_
 * prefix plus the status description, and that failed writes leave the cells unchanged.
 */
using SuperProInterface;
using Xunit;

// One class: the tests share the stand-in's attached key, so they must not run in parallel.
public class SuperproUtilTests
{
    private const ushort DEVELOPER_ID = 0x1234;
    private const ushort WRITE_PASSWORD = 0x5678;

    [Fact]
    public void WriteCellThenReadCellGivesTheValueBack()
    {
        // A fresh AttachKey gives zeroed cells, so no earlier test's writes carry over.
        Superpro.AttachKey(DEVELOPER_ID, WRITE_PASSWORD);
        ushort data = 0;

        Assert.True(SuperproUtil.WriteCell(DEVELOPER_ID, WRITE_PASSWORD, 7, 4242));
        Assert.True(SuperproUtil.ReadCell(DEVELOPER_ID, 7, ref data));
        Assert.Equal(4242, data);
    }

    [Fact]
    public void WriteCellsUpToTheLastCellReadsBackAndPastItReturnsFalse()
    {
        Superpro.AttachKey(DEVELOPER_ID, WRITE_PASSWORD);
        ushort[] data = null;

        Assert.True(SuperproUtil.WriteCells(DEVELOPER_ID, WRITE_PASSWORD, 60, new ushort[] { 1, 2, 3, 4 }));
        Assert.True(SuperproUtil.ReadCells(DEVELOPER_ID, 60, 4, ref data));
        Assert.Equal(new ushort[] { 1, 2, 3, 4 }, data);

        // Five cells from 60 run past cell 63, so WriteCells returns false instead of throwing,
        // and the read below shows cells 60 to 63 kept their values.
        Assert.False(SuperproUtil.WriteCells(DEVELOPER_ID, WRITE_PASSWORD, 60, new ushort[] { 9, 9, 9, 9, 9 }));
        SuperproUtil.ReadCells(DEVELOPER_ID, 60, 4, ref data);
        Assert.Equal(new ushort[] { 1, 2, 3, 4 }, data);
    }

    [Fact]
    public void WithoutTheDevelopersKeyReadsThrowKeyNotInstalled()
    {
        ushort data = 0;
        ushort[] cells = { 5 };

        // Having no key and having a key with another developer id both make RNBOsproFindFirstUnit
        // return UNIT_NOT_FOUND.
        foreach (bool otherKey in new[] { false, true })
        {
            if (otherKey)
                Superpro.AttachKey(DEVELOPER_ID + 1, WRITE_PASSWORD);
            else
                Superpro.DetachKey();

            var ex = Assert.Throws<SuperproException>(() => SuperproUtil.ReadCell(DEVELOPER_ID, 0, ref data));
            Assert.Equal(SuperproUtil.MSG_ERROR_FIND + "Unita' non trovata\r\nRNBOsproFindFirstUnit", ex.Message);
        }

        Assert.Throws<SuperproException>(() => SuperproUtil.ReadCells(DEVELOPER_ID, 0, 3, ref cells));
        // The array began as { 5 }, so this zeroed length-3 result shows ReadCells replaces the
        // array before the lookup fails.
        Assert.Equal(new ushort[3], cells);
    }

    [Fact]
    public void BadAddressAndWrongPasswordThrowTheDriversStatus()
    {
        Superpro.AttachKey(DEVELOPER_ID, WRITE_PASSWORD);
        SuperproUtil.WriteCell(DEVELOPER_ID, WRITE_PASSWORD, 0, 11);
        ushort data = 0;

        // Address 64 is one past the last cell, which gives INVALID_ADDRESS.
        var ex = Assert.Throws<SuperproException>(() => SuperproUtil.ReadCell(DEVELOPER_ID, 64, ref data));
        Assert.Equal(SuperproUtil.MSG_ERROR_READ + "Indirizzo di memoria non valido\r\nRNBOsproRead", ex.Message);

        ex = Assert.Throws<SuperproException>(() => SuperproUtil.WriteCell(DEVELOPER_ID, WRITE_PASSWORD + 1, 0, 22));
        // Unlike the read failures, this message carries no driver call name.
        Assert.Equal(SuperproUtil.MSG_ERROR_WRITE + "Accesso negato", ex.Message);
        SuperproUtil.ReadCell(DEVELOPER_ID, 0, ref data);
        Assert.Equal(11, data);
    }

    [Fact]
    public void GetKeyErrStatusDescrNamesKnownCodesAndNumbersUnknownOnes()
    {
        Assert.Equal("Inizializzazione non eseguita", SuperproUtil.GetKeyErrStatusDescr(57));
        Assert.Equal("Errore sconosciuto numero 14", SuperproUtil.GetKeyErrStatusDescr(14));
    }
}

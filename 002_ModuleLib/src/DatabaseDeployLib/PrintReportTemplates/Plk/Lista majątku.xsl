<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/">
    <table>
      <tr><th>Nazwa</th><th>Numer seryjny</th></tr>
      <xsl:for-each select="//Asset">
        <tr><td><xsl:value-of select="Name"/></td><td><xsl:value-of select="SerialNo"/></td></tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>

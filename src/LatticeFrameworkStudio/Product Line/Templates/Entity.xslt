<?xml version="1.0" encoding="utf-8"?>
<!-- One C# class for each entity: a property for each column. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="text" />
	<xsl:template match="/">
		<xsl:for-each select="//entity">
			<xsl:text>public class </xsl:text>
			<xsl:value-of select="@name" />
			<xsl:text>&#10;{&#10;</xsl:text>
			<xsl:for-each select="columns/column">
				<xsl:text>    public </xsl:text>
				<xsl:choose>
					<xsl:when test="@type = 'integer'">int</xsl:when>
					<xsl:when test="@type = 'decimal'">decimal</xsl:when>
					<xsl:when test="@type = 'float'">float</xsl:when>
					<xsl:when test="@type = 'double'">double</xsl:when>
					<xsl:when test="@type = 'boolean'">bool</xsl:when>
					<xsl:when test="@type = 'date' or @type = 'datetime' or @type = 'timestamp'">System.DateTime</xsl:when>
					<xsl:when test="@type = 'binary'">byte[]</xsl:when>
					<xsl:otherwise>string</xsl:otherwise>
				</xsl:choose>
				<xsl:if test="@nullable = 'true' and (@type = 'integer' or @type = 'decimal' or @type = 'float' or @type = 'double' or @type = 'boolean' or @type = 'date' or @type = 'datetime' or @type = 'timestamp')">?</xsl:if>
				<xsl:text> </xsl:text>
				<xsl:value-of select="@name" />
				<xsl:text> { get; set; }&#10;</xsl:text>
			</xsl:for-each>
			<xsl:text>}&#10;</xsl:text>
		</xsl:for-each>
	</xsl:template>
</xsl:stylesheet>
